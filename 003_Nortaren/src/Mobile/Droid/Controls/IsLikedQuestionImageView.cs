/*
 * An ImageView that shows either a liked or a not-liked question icon, tinted with a shared accent
 * colour. Each assignment to IsLiked swaps the drawable and reapplies the tint, reading
 * BaseViewModel.StaticOtherAccentColor at that moment, so a changed accent takes effect on the
 * next assignment.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using Android.Widget;

using Nortaren.ViewModels;

namespace Nortaren.Mobile.Droid.Controls
{
    public class IsLikedQuestionImageView : ImageView
    {
        #region Конструкторы 

        public IsLikedQuestionImageView(Context context)
            : base(context)
        {}

        public IsLikedQuestionImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {}

        /// <summary>
        /// Used by the Xamarin runtime when it wraps an existing Java instance of this view.
        /// </summary>
        public IsLikedQuestionImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {}

        #endregion

        #region Свойства

        public bool IsLiked
        {
            set
            {
                // ParseColor throws if the shared colour string is not a valid colour.
                SetColorFilter(Color.ParseColor(BaseViewModel.StaticOtherAccentColor));
                SetImageResource(value
                                     ? Resource.Drawable.liked_question_image
                                     : Resource.Drawable.question_not_liked_image);
                Invalidate();
            }
        }

        #endregion

      
    }
}
