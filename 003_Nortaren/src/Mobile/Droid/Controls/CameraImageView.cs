/*
 * Provides an image button that, while enabled, opens a two-choice dialog and runs one of two
 * bound commands: take a photo or choose a picture. The IsEnabled setter must run at least once,
 * because it is what loads and tints the camera drawable and sets its opacity. A click only opens
 * the dialog when IsEnabled is true, and the tapped dialog row decides which command runs.
 */
using System;
using System.Windows.Input;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Nortaren.Mobile.Droid.ColorsTransform;
using Nortaren.Mobile.Droid.Localization;

namespace Nortaren.Mobile.Droid.Controls
{
	public class CameraImageView : ImageView
	{
		/// <summary>
		/// Starts false, so clicks do nothing until IsEnabled is set to true.
		/// </summary>
		private bool isEnabled = false;

		public CameraImageView(Context context) : base(context)
		{
			Click += CameraImageView_Click;
		}

		public CameraImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Click += CameraImageView_Click;
		}

		public CameraImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			Click += CameraImageView_Click;
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set 
			{
				// A fresh drawable is loaded and tinted on every assignment, whatever the value,
				// so the accent tint is always applied.
				var pin = this.Resources.GetDrawable(Resource.Drawable.camera_button_green);
				pin.SetColorFilter(ColorsBitmapTransformator.AccentColor, PorterDuff.Mode.Multiply);
				SetImageDrawable(pin);
				isEnabled = value;
				if (value)
				{
					Visibility = ViewStates.Gone;
					// Mutate gives this view its own drawable state, so the alpha change does not
					// carry over to other users of the same resource. Hiding and re-showing the
					// view around it requests a new layout and redraw.
					this.Drawable.Mutate().SetAlpha(255);
					Visibility = ViewStates.Visible;
				}
				else
				{
					// An alpha of 60 out of 255 leaves the icon at about a quarter of full
					// opacity, showing the disabled state.
					this.Drawable.Mutate().SetAlpha(60);
				}
			}
		}

		public ICommand TakePhoto { get; set; }

		public ICommand ChoosePicture { get; set; }

		private void CameraImageView_Click(object sender, System.EventArgs e)
		{
			if (IsEnabled)
			{
				var builder = new AlertDialog.Builder(Context);
				var items = new[]
				        {
							ViewLocalizationStrings.Instance.CameraLinearLayoutPhoto,
							ViewLocalizationStrings.Instance.CameraLinearLayoutGallery
				        }; 
				builder.SetItems(items, DialogHandler);
				builder.Show();
			}
		}

		private void DialogHandler(object s, DialogClickEventArgs e)
		{
			// Row 0 is the first entry of the items array (photo). Any other row runs
			// ChoosePicture, so the two lists must stay in the same order.
			if (e.Which == 0)
			{
				this.TakePhoto.Execute(null);
			}
			else
			{
				this.ChoosePicture.Execute(null);
			}
		}
	}
}
