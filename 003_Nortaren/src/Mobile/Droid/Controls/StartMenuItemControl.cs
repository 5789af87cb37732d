/*
 * A start-menu tile made by inflating the StartMenuItemControl layout into itself, with a
 * background panel, a cached image and a text label. InitComponents inflates once from the context
 * constructors, and later calls return early. IsSelected restyles the tile. Unselected, it gets a
 * pressed/normal drawable list tinted with AccentColor, dark grey text that turns white when
 * pressed, and an image tint from the shared accent colour. Selected, it gets a solid AccentColor
 * background, white text and no image tint. AccentColor must be set before IsSelected for these
 * colours to use it.
 */
using System;
using System.Windows.Input;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Nortaren.Mobile.Droid;
using Nortaren.Mobile.Droid.ColorsTransform;
using Nortaren.Mobile.Droid.Views;
using Nortaren.ViewModels;

namespace Nortaren.Mobile.Droid.Controls
{
	public class StartMenuItemControl : RelativeLayout
	{
		private RelativeLayout menuItemBackground;
		private TextViewPlus menuText;
        private CachedImageView image;
        private bool isInGridMode = true;

		public StartMenuItemControl(Context context)
			: base(context)
		{
			this.InitComponents();
		}

		public StartMenuItemControl(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			this.InitComponents();
		}

		public StartMenuItemControl(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		public string ImageSrcName
		{
			set{this.image.ImageUrl = value;}
		}

		public ICommand NavigationCommand { get; set; }

		public string MenuText
		{
			set
			{
				// A null value throws NullReferenceException at ToCharArray.
				var txtArr = value.ToCharArray();
				this.menuText.SetText(txtArr, 0, txtArr.Length);
			}
		}

		public bool IsInGridMode
		{
			get{return this.isInGridMode;}
			set
			{
				this.isInGridMode = value;
				// InitComponents inflates only while the label has not been created yet.
				this.InitComponents();
			}
		}

		public Color AccentColor{get;set;}
		public Color BackgroundColor{get;set;}

		public bool IsSelected
		{
			set
			{
                // Stays null in the selected branch, which clears the image's tint.
                Android.Graphics.Color? imageTransformColor = null;
				if (!value)
				{
					var states = new StateListDrawable();
					var unselected  = this.Resources.GetDrawable(Resource.Drawable.StartMenuItemBackgroundFocuse);
					var selected = this.Resources.GetDrawable(Resource.Drawable.StartMenuItemBackground);

					// A state list uses the first entry whose states all match, so a pressed tile
					// shows the focus drawable and an enabled, unpressed one shows the normal
					// drawable.
					states.AddState(new int[]{Android.Resource.Attribute.StatePressed}, unselected);
					states.AddState(new int[]{Android.Resource.Attribute.StateEnabled}, selected);

					// Multiply applies AccentColor to whichever drawable is showing.
					states.SetColorFilter(this.AccentColor, PorterDuff.Mode.Multiply);

	                // The empty state set matches everything, so the text is white when pressed
	                // and #434343 otherwise.
	                int[][] colorStates = {new[] {Android.Resource.Attribute.StatePressed}, new int[0]};

					var colorStateList = new ColorStateList(colorStates, new int[] { Color.White, Color.ParseColor("#434343") });

					this.menuText.SetTextColor(colorStateList);
					this.menuItemBackground.SetBackgroundDrawable(states);
				    imageTransformColor = Color.ParseColor(BaseViewModel.StaticAccentColor);
				}
				else
				{
					this.menuItemBackground.SetBackgroundColor(this.AccentColor);
					this.menuText.SetTextColor(Color.ParseColor("#FFFFFF"));
				}
                image.TransformColor = imageTransformColor;
			}
		}

		private void InitComponents()
		{
			// A non-null label shows the layout is already inflated, so a second copy is never
			// added.
			if (this.menuText != null)
			{
				return;
			}

			var inflater = (LayoutInflater)this.Context.GetSystemService(Context.LayoutInflaterService);

			// Inflating with this as the root attaches the layout's views to the control, which is
			// why the lookups below search this view.
			inflater.Inflate(Resource.Layout.StartMenuItemControl, this);
			this.menuItemBackground = this.FindViewById<RelativeLayout>(Resource.Id.MenuItemBackground);
			this.image = this.FindViewById<CachedImageView>(Resource.Id.MenuItemImage);
			this.menuText = this.FindViewById<TextViewPlus>(Resource.Id.MenuItemText);
			this.menuText.SetTextColor(ViewColors.GrayOrWhiteSelectorTextColor);
		}
	}
}
