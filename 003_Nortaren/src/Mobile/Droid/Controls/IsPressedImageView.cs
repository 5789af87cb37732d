namespace Nortaren.Mobile.Droid.Controls
{
    using System;

    using Android.Content;
    using Android.Graphics;
    using Android.OS;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Widget;

    using Nortaren.Mobile.Droid.ColorsTransform;
    using Nortaren.ViewModels;

    using ImageView = Android.Widget.ImageView;

    /// <summary>
    /// The is pressed image view.
    /// </summary>
    public class IsPressedImageView : ImageView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsPressedImageView"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        public IsPressedImageView(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IsPressedImageView"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="attrs">
        /// The attrs.
        /// </param>
        public IsPressedImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IsPressedImageView"/> class.
        /// </summary>
        /// <param name="javaReference">
        /// The java reference.
        /// </param>
        /// <param name="transfer">
        /// The handle ownership.
        /// </param>
        public IsPressedImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Sets IsSetRating.
        /// </summary>
        public double IsSetRating
        {
            set
            {
                Bitmap bitmap;
                if (value == 0)
                {
                    bitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.NotVoted);
                }
                else
                {
                    bitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.Voted);
                }

                Bitmap bitmapResult = ColorsBitmapTransformator.ConvertToBright(Context, bitmap, Color.ParseColor(BaseViewModel.SataticMenuAccentColor));
                SetImageBitmap(bitmapResult);
            }
        }
    }
}
