/*
 * A selectable list row for language dialogs: it inflates a layout with a title, a check-mark
 * image and a colored line, and shows the title of the LanguageFormat given as its data model. A
 * click on the row flips Checked. The Checked setter restyles the text and check mark and then
 * raises CheckedChange, so a hosting adapter can track which rows are checked. Position is only
 * stored here for whoever uses the row.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Nortaren.ViewModels;
using Nortaren.Mobile.Droid.ColorsTransform;

namespace Nortaren.Mobile.Droid.Controls.Dialogs
{
    public class LanguagePopupListItemControl : LinearLayout, IDialogListItemControl<LanguageFormat>
    {
        #region members
        TextView mainTextView;
        ImageView checkImageView;
        LinearLayout colorLine;

        /// <summary>
        /// Nullable so that the first assignment, even of false, differs from the stored value and
        /// applies the matching styling; until then Checked reads as false.
        /// </summary>
        bool? isChecked;
        LanguageFormat dataModel;

        public event EventHandler<CompoundButton.CheckedChangeEventArgs> CheckedChange;
        #endregion

        #region properties
        public string Text
        {
            get { return mainTextView.Text; }
            set { mainTextView.Text = value; }
        }

        public string LineColor
        {
            set
            {
                string color = value;
                // Accepts colors with or without the leading '#', so "ff7937" becomes "#ff7937"
                // before parsing.
                if (color[0] != '#')
                    color = "#" + color;
                colorLine.SetBackgroundColor(Color.ParseColor(color));
            }
        }

        public bool Checked
        {
            get { return isChecked.HasValue && isChecked.Value; }
            set
            {
                // Assigning the current value again does nothing, so no restyling happens and
                // CheckedChange is not raised twice.
                if (isChecked != value)
                {
                    if (value)
                    {
                        mainTextView.SetTextColor(ViewColors.SpinnerItemSelectedTextColorStandart);
                        // The selected check icon is decoded from resources and recolored to the
                        // conference accent color, while the unselected state uses its drawable
                        // unchanged.
                        checkImageView.SetImageBitmap(ColorsBitmapTransformator.Convert(Context, BitmapFactory.DecodeResource(Context.Resources, Resource.Drawable.ic_check_selected), ViewColors.ConferenceAccentColor));
                    }
                    else
                    {
                        mainTextView.SetTextColor(ViewColors.SpinnerItemDefaultTextColorStandart);
                        checkImageView.SetImageResource(Resource.Drawable.ic_check);
                    }

                    // The new state is stored before the event fires, so handlers that read
                    // Checked see the updated value.
                    isChecked = value;
                    if (CheckedChange != null)
                        CheckedChange(this, new CheckBox.CheckedChangeEventArgs(value));
                }
            }
        }
        #endregion

        #region IDialogListItemControl impl
        public LanguageFormat DataModel
        {
            get { return dataModel; }
            set
            {
                dataModel = value;
                Text = value.LanguageTitle;
            }
        }

        public int Position
        {
            get;
            set;
        }
        #endregion

        #region constructors
        /// <summary>
        /// Satisfies the new() constraint of the dialog classes; it passes no context and skips
        /// InitComponents, so no child views are inflated.
        /// </summary>
        public LanguagePopupListItemControl() : base(null)
        {
        }

        public LanguagePopupListItemControl(Context context) : base(context)
        {
            InitComponents();
        }

        public LanguagePopupListItemControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitComponents();
        }

        public LanguagePopupListItemControl(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            if (ChildCount == 0)
            {
                InitComponents();
            }
            else
            {
                mainTextView = FindViewById<TextView>(Resource.Id.mainTextView);
                checkImageView = FindViewById<ImageView>(Resource.Id.checkImageView);
                colorLine = FindViewById<LinearLayout>(Resource.Id.lineLayout);
            }
        }
        #endregion

        #region helpers
        private void InitComponents()
        {
            LayoutInflater inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.LanguagePopupListItemControlLayout, this);

            mainTextView = FindViewById<TextView>(Resource.Id.mainTextView);
            checkImageView = FindViewById<ImageView>(Resource.Id.checkImageView);
            colorLine = FindViewById<LinearLayout>(Resource.Id.lineLayout);


            // Tapping anywhere on the row toggles the check state through the Checked setter,
            // which also raises CheckedChange.
            Click += (object s, EventArgs e) =>
                {
                    Checked = !Checked;
                };
        }
        #endregion
    }
}
