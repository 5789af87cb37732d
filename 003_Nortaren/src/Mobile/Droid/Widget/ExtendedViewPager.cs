using Android.Content;
using Android.Support.V4.View;
using Android.Util;

namespace CompanyName.Mobile.Droid.Widget
{
	/// <summary>
	/// The pager of the photo gallery (ImageGallery), one TouchImageView per page.
	/// </summary>
	public class ExtendedViewPager : ViewPager
	{
		public ExtendedViewPager(Context context) : base(context)
		{
		}

		public ExtendedViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}
}
