/*
 * Provides a checkable row for a filter list: a title, a check image and a colored line, filled
 * from a BusinessEntityBase through its "Title" and "Color" fields. Clicking the row toggles
 * Checked. The Checked setter updates the text color and check image, then raises CheckedChange,
 * but only when the value actually changes. The check state starts out unset, so the first
 * assignment always applies a look and fires the event.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Droid.ColorsTransform;
using Nortaren.Mobile.Droid.Controls.Dialogs;

namespace Nortaren.Mobile.Droid.Controls
{

    public class FilterPopupListItemControl : LinearLayout, IDialogListItemControl<BusinessEntityBase>
    {
        private TextView mainTextView;
		private ImageView checkImageView;
		private LinearLayout colorLine;

        /// <summary>
        /// The null start means the first assignment of either true or false counts as a change,
        /// because null != false holds for a nullable bool.
        /// </summary>
        private bool? isChecked = null;

        public FilterPopupListItemControl() : base(null)
        {
        }

        public FilterPopupListItemControl(Context context) : base(context)
        {
            InitComponents();
        }

        public FilterPopupListItemControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitComponents();
        }

		public FilterPopupListItemControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			if (this.ChildCount == 0)
			{
				InitComponents();
			}
			else
			{
				this.mainTextView = this.FindViewById<TextView>(Resource.Id.mainTextView);
				this.checkImageView = this.FindViewById<ImageView>(Resource.Id.checkImageView);
				this.colorLine = this.FindViewById<LinearLayout>(Resource.Id.line);
			}
		}

        public event EventHandler<Android.Widget.CompoundButton.CheckedChangeEventArgs> CheckedChange;

        public string Text
        {
            get { return mainTextView.Text; }
            set { mainTextView.Text = value; }
        }

		public string LineColor
		{
			set 
			{ 
				// A null or empty value leaves the current line color as it is.
				if (!string.IsNullOrEmpty(value))
				{
					string hex = value;
					// Color.ParseColor expects a leading '#', so "FF8800" becomes "#FF8800".
					if (hex[0] != '#')
					{
						hex = "#" + hex;
					}
					
					try
					{
						this.colorLine.SetBackgroundColor(Color.ParseColor(hex));
					}
					catch
					{
						this.colorLine.SetBackgroundColor(Color.OrangeRed);
					}
					
				}
			}
		}

        public bool Checked
        {
            get { return isChecked.HasValue && isChecked.Value; }
            set
            {
                // Assigning the current value again changes nothing and raises no event.
                if (isChecked != value)
                {
					if (value)
					{	
						mainTextView.SetTextColor(ViewColors.SpinnerItemSelectedTextColor);
						this.checkImageView.SetImageResource(Resource.Drawable.check);
						this.checkImageView.SetColorFilter(ColorsBitmapTransformator.AccentColor, PorterDuff.Mode.Multiply);
					}
					else
					{
						mainTextView.SetTextColor(ViewColors.SpinnerItemDefaultTextColor);
						this.checkImageView.SetImageResource(Resource.Drawable.uncheck);
					}
					
                    isChecked = value;

                    // Listeners are told of every change, including one made in code rather than
                    // by a click.
                    if (CheckedChange != null)
                    {
                        CheckedChange(this, new Android.Widget.CompoundButton.CheckedChangeEventArgs(value));
                    }
                }
            }
        }

        #region Implementation of IDialogListItemControl<BusinessEntityBase>

        private BusinessEntityBase dataModel;

        public BusinessEntityBase DataModel
        {
            get { return dataModel; }
            set
            {
                dataModel = value;
                // Both fields must exist and hold strings, or the cast or lookup fails. The color
                // goes through LineColor, so a value without '#' or an invalid value is handled
                // there.
                this.Text = (string) value.Fields["Title"].Value;
				this.LineColor = (string)value.Fields["Color"].Value;
            }
        }

        #endregion

        private void InitComponents()
        {
			LayoutInflater inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
			inflater.Inflate(Resource.Layout.slidingmenu_list_item_with_colorline, this);

			this.mainTextView = this.FindViewById<TextView>(Resource.Id.mainTextView);
			this.checkImageView = this.FindViewById<ImageView>(Resource.Id.checkImageView);
			this.colorLine = this.FindViewById<LinearLayout>(Resource.Id.line);
			
            // Each click flips the state through the Checked setter, so the look and the
            // CheckedChange event stay in step.
            this.Click += (s, e) =>
                {
                    this.Checked = !this.Checked;
                };
        }

        public int Position { get; set; }
    }
}
