using System;
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace Nortaren.Mobile.Droid.Controls
{
	/// <summary>
	/// The dots under a ViewPager: follows the pager's page and reports each page it moves to, telling
	/// whether it is the last one.
	/// </summary>
	public class CirclePageIndicator : View
	{
		private ViewPager viewPager;

		public CirclePageIndicator(Context context) : base(context)
		{
		}

		public CirclePageIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<PositionChangedEventArgs> PositionChanged;

		public int CurrentPage { get; private set; }

		public void SetViewPager(ViewPager pager)
		{
			if (viewPager != null)
				viewPager.PageSelected -= ViewPager_PageSelected;
			viewPager = pager;
			viewPager.PageSelected += ViewPager_PageSelected;
			OnPageSelected(viewPager.CurrentItem);
		}

		private void ViewPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
		{
			OnPageSelected(e.Position);
		}

		private void OnPageSelected(int position)
		{
			CurrentPage = position;
			Invalidate();
			var count = viewPager.Adapter != null ? viewPager.Adapter.Count : 0;
			if (PositionChanged != null)
				PositionChanged(this, new PositionChangedEventArgs(position, position == count - 1));
		}
	}
}
