namespace Nortaren.Mobile.Droid.Controls
{
    using Android.Content;
    using Android.Graphics;
    using Android.Util;
    using Android.Views;

    /// <summary>
    /// The photo image view.
    /// </summary>
    public class PhotoImageView : Android.Widget.ImageView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PhotoImageView"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        public PhotoImageView(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotoImageView"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="attrs">
        /// The attrs.
        /// </param>
        public PhotoImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotoImageView"/> class.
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
        public PhotoImageView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }

        /// <summary>
        /// Sets Photo.
        /// </summary>
        public byte[] Photo
        {
            set
            {
                if (value == null)
                {
                    this.Visibility = ViewStates.Gone;
                    return;
                }

                Bitmap bitmap = BitmapFactory.DecodeByteArray(value, 0, value.Length);
                this.SetImageBitmap(bitmap);
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
                this.Visibility = ViewStates.Visible;
            }
        }
    }
}
