// Stand-in of the device (support library v4): FragmentStatePagerAdapter, pages that are fragments added to the pager through a transaction.
using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
	{
		readonly FragmentManager manager;
		FragmentTransaction current;
		readonly Dictionary<int, Fragment> fragments = new Dictionary<int, Fragment>();

		protected FragmentStatePagerAdapter(FragmentManager fm) { manager = fm; }
		protected FragmentStatePagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public abstract Fragment GetItem(int position);

		public override void StartUpdate(ViewGroup container) { }
		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			Fragment f;
			if (fragments.TryGetValue(position, out f)) return f;
			f = GetItem(position);
			fragments[position] = f;
			if (current == null) current = manager.BeginTransaction();
			if (container.Id == View.NoId) container.Id = Android.StandIn.ResourceTable.Find("id", "pager_" + container.GetHashCode());
			current.Add(container.Id, f);
			return f;
		}
		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj)
		{
			// Unlike the support library, which saves the fragment's instance state here and
			// restores it when the page is instantiated again, this stub just removes the fragment
			// and keeps no state.
			var f = (Fragment)obj;
			fragments.Remove(position);
			if (current == null) current = manager.BeginTransaction();
			current.Remove(f);
		}
		public override void FinishUpdate(ViewGroup container)
		{
			if (current == null) return;
			current.CommitAllowingStateLoss();
			current = null;
			manager.ExecutePendingTransactions();
		}
		public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object obj) { return ((Fragment)obj).View == view; }
	}
}
