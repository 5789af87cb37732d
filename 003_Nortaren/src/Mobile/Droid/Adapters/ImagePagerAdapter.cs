/*
 * Feeds a ViewPager one fitted ImageView per drawable resource id, in the order given. The ids are
 * copied into a list at construction, so the page count stays fixed. Views are created when the
 * pager asks for a page and removed from the container when it drops one.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

namespace Nortaren.Mobile.Droid.Adapters
{
	/// <summary>
	/// One page per drawable: the welcome tour pictures.
	/// </summary>
	public class ImagePagerAdapter : PagerAdapter
	{
		private readonly Context context;
		private readonly List<int> imageResourceIds;

		public ImagePagerAdapter(Context context, IEnumerable<int> imageResourceIds)
		{
			this.context = context;
			this.imageResourceIds = imageResourceIds.ToList();
		}

		public override int Count
		{
			get { return imageResourceIds.Count; }
		}

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			var imageView = new ImageView(context);
			imageView.SetScaleType(ImageView.ScaleType.FitCenter);
			imageView.SetImageResource(imageResourceIds[position]);
			container.AddView(imageView);
			return imageView;
		}

		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			container.RemoveView((View)@object);
		}

		public override bool IsViewFromObject(View view, Java.Lang.Object @object)
		{
			// InstantiateItem returns the view itself as the page key, so comparing by identity is
			// enough.
			return view == @object;
		}
	}
}
