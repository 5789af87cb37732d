/*
 * A checkable list row that shows a date and a check mark, inflated from a shared list item
 * layout. DataModel stores the date and writes it into the text in the selected app language.
 * Checked switches the text colour and check image and raises CheckedChange. A click on the row
 * toggles Checked, so the owner learns of selections through that event.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Droid.ColorsTransform;

namespace Nortaren.Mobile.Droid.Controls.Dialogs
{
    public class DatePickerListItemControl: LinearLayout, IDialogListItemControl<DateTime>
    {
        #region Fields
        /// <summary>
        /// Backing delegate for the public CheckedChange event, whose accessors only add and remove
        /// handlers here.
        /// </summary>
        private event EventHandler<CompoundButton.CheckedChangeEventArgs> OnCheckedChange;
        private TextView mainTextView;
        private ImageView checkImageView;
        /// <summary>
        /// Null until the first assignment, so the first set of Checked updates the visuals even
        /// when the value is false.
        /// </summary>
        private bool? isChecked;
        private DateTime dataModel;

        #endregion

        #region Constructors / Destructors

        public DatePickerListItemControl() : base(null)
        {
        }

        public DatePickerListItemControl(Context context) : base(context)
        {
            InitComponents();
        }

        public DatePickerListItemControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitComponents();
        }

        /// <summary>
        /// Used when a managed wrapper is created for an existing Java view. If its children were
        /// already inflated, only the two views are looked up again; otherwise the layout is
        /// inflated.
        /// </summary>
        public DatePickerListItemControl(IntPtr javaReference, JniHandleOwnership transfer)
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
            }
        }
        #endregion

        #region Events
        public event EventHandler<CompoundButton.CheckedChangeEventArgs> CheckedChange
        {
            add { OnCheckedChange += value; }
            remove { OnCheckedChange -= value; }
        }

        #endregion

		#region Properties
        public string Text
        {
            get { return mainTextView.Text; }
            set { mainTextView.Text = value; }
        }

        public bool Checked
        {
            get { return isChecked.HasValue && isChecked.Value; }
            set
            {
                // Runs on the first set or when the value changes; setting the same value again
                // does nothing and raises no event.
                if (isChecked != value || !isChecked.HasValue)
                {
                    if (value)
                    {
                        mainTextView.SetTextColor(ViewColors.SpinnerItemSelectedTextColorStandart);
                        checkImageView.SetImageResource(Resource.Drawable.check);
                        // The check image is tinted with the accent colour.
                        checkImageView.SetColorFilter(ViewColors.ConferenceAccentColor, PorterDuff.Mode.Multiply);
                    }
                    else
                    {
                        mainTextView.SetTextColor(ViewColors.SpinnerItemDefaultTextColorStandart);
                        checkImageView.SetImageResource(Resource.Drawable.uncheck);
                    }
                    isChecked = value;
                    if (OnCheckedChange != null)
                    {
                        OnCheckedChange(this, new CompoundButton.CheckedChangeEventArgs(value));
                    }
                }
            }
        }
        #endregion
		#region IDialogListItemControl
        public DateTime DataModel
        {
            get
            {
                return dataModel;
            }
            set
            {   
                dataModel = value;
                // The culture comes from the selected language setting. Exactly "ru-Ru" puts the
                // day before the abbreviated month, and any other value puts the month first; both
                // end with the four-digit year.
                var culture = new CultureInfo(SettingManager.SelectedLanguage);
                Text = value.ToString(
                        SettingManager.SelectedLanguage == "ru-Ru" ?
                        "dd MMM yyyy" :
                        "MMM dd yyyy",
                    culture);
            }
        }

        /// <summary>
        /// Row index set by the owning list; this class does not read it.
        /// </summary>
        public int Position { get; set; }

        #endregion
		
        #region Private Members
		
        private void InitComponents()
        {
            // Inflates with this row as the parent, so the layout's views become children of this
            // LinearLayout.
            var inflater = (LayoutInflater)Context.GetSystemService("layout_inflater");
            inflater.Inflate(Resource.Layout.tmp_smart_picker_list_item, this);

            mainTextView = FindViewById<TextView>(Resource.Id.mainTextView);
            checkImageView = FindViewById<ImageView>(Resource.Id.checkImageView);
            // Toggling goes through Checked, which updates the visuals and raises CheckedChange.
            this.Click += (s, e) =>
                {
                    this.Checked = !this.Checked;
                };
        }
		
        #endregion
    }
}
