namespace Nortaren.Mobile.Droid.Controls
{
    using Android.Content;
    using Android.Util;
    using Android.Views;

    using ImageView = Android.Widget.ImageView;

    /// <summary>
    /// The is visibility arrow image.
    /// </summary>
    public class IsVisibilityArrowImage : ImageView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsVisibilityArrowImage"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        public IsVisibilityArrowImage(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IsVisibilityArrowImage"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="attrs">
        /// The attrs.
        /// </param>
        public IsVisibilityArrowImage(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IsVisibilityArrowImage"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="attrs">
        /// The attrs.
        /// </param>
        /// <param name="defStyle">
        /// The def style.
        /// </param>
        public IsVisibilityArrowImage(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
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
