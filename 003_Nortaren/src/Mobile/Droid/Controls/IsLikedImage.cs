namespace Nortaren.Mobile.Droid.Controls
{
    using Android.Content;
    using Android.Graphics;
    using Android.Util;
    using Android.Views;
    using Android.Widget;

    using Cirrious.MvvmCross.Binding.Droid.Views;

    using Nortaren.Mobile.Droid.ColorsTransform;

    using ImageView = Android.Widget.ImageView;

    /// <summary>
    /// The is liked image.
    /// </summary>
    public class IsLikedImage : MvxImageView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsLikedImage"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        public IsLikedImage(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IsLikedImage"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="attrs">
        /// The attrs.
        /// </param>
        public IsLikedImage(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Sets Color.
        /// </summary>
        public Color Color
        {
            set
            {
                SetColorFilter(value, PorterDuff.Mode.Multiply); 
            }
        }

        /// <summary>
        /// Sets favorite image.
        /// </summary>
        public bool FavoriteImage
        {
            set
            {
                SetImageResource(value ? Resource.Drawable.additemtofavorites : Resource.Drawable.unfavoriteitem);
            }
        }

        /// <summary>
        /// Sets visibility settings for current control.
        /// </summary>
        public bool IsNotVisibility
        {
            set
            {
                if (!value)
                {
                    Visibility = ViewStates.Visible;                        
                }
                else
                {
                    Visibility = ViewStates.Gone;     
                }
            }
        }

        /// <summary>
        /// Sets visibility settings for current control.
        /// </summary>
        public bool IsVisibility
        {
            set
            {
                if (value)
                {
                    Visibility = ViewStates.Visible;                        
                }
                else
                {
                    Visibility = ViewStates.Gone;     
                }
            }
        }
    }
}
