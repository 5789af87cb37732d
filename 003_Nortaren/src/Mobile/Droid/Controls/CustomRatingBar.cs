/*
 * A RatingBar for binding: RatingValue exposes the rating as a double, and RatingChangeCommand
 * receives the new rating when the user changes it.
 */
using Android.Widget;
using Android.Content;
using Android.Util;
using Cirrious.MvvmCross.ViewModels;

namespace Nortaren.Mobile.Droid.Controls
{
	public class CustomRatingBar : RatingBar
	{
		public CustomRatingBar(Context context) : base(context)
		{
			InitComponents();
		}

		public CustomRatingBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			InitComponents();
		}

		public double RatingValue
		{
			get { return this.Rating; }
			// The double is narrowed to float for the base Rating.
			set {  this.Rating = (float)value; }
		}

		public MvxCommand<double> RatingChangeCommand{ get; set;}

		private void InitComponents()
		{
			this.RatingBarChange += CustomRatingBar_RatingBarChange;
		}

		void CustomRatingBar_RatingBarChange (object sender, RatingBar.RatingBarChangeEventArgs e)
		{
			// Only user changes reach the command, so setting RatingValue from a binding does not
			// echo back into it.
			if(e.FromUser)
				this.RatingChangeCommand.Execute((double)e.Rating);
		}
	}
}
