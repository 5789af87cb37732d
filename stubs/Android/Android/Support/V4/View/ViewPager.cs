// Stand-in of the device (support library v4): ViewPager and PagerAdapter; the pager keeps the current page and its neighbours instantiated and raises PageSelected.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public const int PositionUnchanged = -1, PositionNone = -2;
		readonly List<DataSetObserver> observers = new List<DataSetObserver>();

		protected PagerAdapter() { }
		protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public abstract int Count { get; }
		public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object obj);
		public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) { throw new NotSupportedException("Required method InstantiateItem was not overridden"); }
		public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj) { throw new NotSupportedException("Required method DestroyItem was not overridden"); }
		public virtual void StartUpdate(ViewGroup container) { }
		public virtual void FinishUpdate(ViewGroup container) { }
		public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object obj) { }
		public virtual int GetItemPosition(Java.Lang.Object obj) { return PositionUnchanged; }
		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) { return null; }
		public string GetPageTitle(int position) { var t = GetPageTitleFormatted(position); return t != null ? t.ToString() : null; }
		public virtual float GetPageWidth(int position) { return 1f; }

		public void RegisterDataSetObserver(DataSetObserver o) { observers.Add(o); }
		public void UnregisterDataSetObserver(DataSetObserver o) { observers.Remove(o); }
		public virtual void NotifyDataSetChanged() { foreach (var o in observers.ToArray()) o.OnChanged(); }
	}

	public class ViewPager : ViewGroup
	{
		public class PageSelectedEventArgs : EventArgs { public PageSelectedEventArgs(int position) { Position = position; } public int Position { get; private set; } }
		public class PageScrolledEventArgs : EventArgs
		{
			public PageScrolledEventArgs(int position, float offset, int offsetPixels) { Position = position; PositionOffset = offset; PositionOffsetPixels = offsetPixels; }
			public int Position { get; private set; }
			public float PositionOffset { get; private set; }
			public int PositionOffsetPixels { get; private set; }
		}
		public class PageScrollStateChangedEventArgs : EventArgs { public PageScrollStateChangedEventArgs(int state) { State = state; } public int State { get; private set; } }
		public interface IOnPageChangeListener { void OnPageScrollStateChanged(int state); void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels); void OnPageSelected(int position); }

		sealed class Observer : DataSetObserver { readonly ViewPager p; public Observer(ViewPager p) { this.p = p; } public override void OnChanged() { p.DataChanged(); } }

		PagerAdapter adapter;
		int current, offscreen = 1;
		readonly Dictionary<int, Java.Lang.Object> items = new Dictionary<int, Java.Lang.Object>();
		readonly Observer observer;
		IOnPageChangeListener listener;

		public ViewPager(Context context) : base(context) { observer = new Observer(this); }
		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { observer = new Observer(this); }
		protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { observer = new Observer(this); }

		public PagerAdapter Adapter
		{
			get { return adapter; }
			set
			{
				if (adapter != null)
				{
					adapter.UnregisterDataSetObserver(observer);
					adapter.StartUpdate(this);
					foreach (var kv in items.ToList()) adapter.DestroyItem(this, kv.Key, kv.Value);
					adapter.FinishUpdate(this);
					items.Clear();
				}
				adapter = value;
				current = 0;
				if (adapter != null) { adapter.RegisterDataSetObserver(observer); Populate(); }
			}
		}
		public int CurrentItem { get { return current; } set { SetCurrentItem(value, true); } }
		public int OffscreenPageLimit { get { return offscreen; } set { offscreen = Math.Max(1, value); Populate(); } }
		public int PageMargin { get; set; }

		public event EventHandler<PageSelectedEventArgs> PageSelected;
		public event EventHandler<PageScrolledEventArgs> PageScrolled;
		public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;
		public void SetOnPageChangeListener(IOnPageChangeListener l) { listener = l; }
		/// <summary>
		/// Unlike the support library, which keeps a list of listeners, this replaces the single
		/// listener, just as SetOnPageChangeListener does.
		/// </summary>
		public void AddOnPageChangeListener(IOnPageChangeListener l) { listener = l; }

		/// <summary>
		/// The smoothScroll argument is ignored and the page changes at once. PageScrolled and
		/// PageScrollStateChanged fire once, with offset 0 and state 0, not over an animated
		/// scroll. The listener gets only OnPageSelected.
		/// </summary>
		public void SetCurrentItem(int item, bool smoothScroll)
		{
			if (adapter == null || adapter.Count == 0) return;
			item = Math.Max(0, Math.Min(adapter.Count - 1, item));
			var changed = item != current;
			current = item;
			Populate();
			if (!changed) return;
			if (listener != null) listener.OnPageSelected(item);
			if (PageSelected != null) PageSelected(this, new PageSelectedEventArgs(item));
			if (PageScrolled != null) PageScrolled(this, new PageScrolledEventArgs(item, 0, 0));
			if (PageScrollStateChanged != null) PageScrollStateChanged(this, new PageScrollStateChangedEventArgs(0));
		}

		void DataChanged()
		{
			if (adapter == null) return;
			adapter.StartUpdate(this);
			// A new position returned by GetItemPosition is not applied, unlike the support
			// library, which moves the page. Only pages that are out of range or return
			// PositionNone are destroyed.
			foreach (var kv in items.ToList())
				if (kv.Key >= adapter.Count || adapter.GetItemPosition(kv.Value) == PagerAdapter.PositionNone) { adapter.DestroyItem(this, kv.Key, kv.Value); items.Remove(kv.Key); }
			adapter.FinishUpdate(this);
			if (current >= adapter.Count) current = Math.Max(0, adapter.Count - 1);
			Populate();
		}

		// Pages within OffscreenPageLimit of the current one are instantiated, the others destroyed.
		void Populate()
		{
			if (adapter == null) return;
			var count = adapter.Count;
			int from = Math.Max(0, current - offscreen), to = Math.Min(count - 1, current + offscreen);
			adapter.StartUpdate(this);
			foreach (var kv in items.Where(kv => kv.Key < from || kv.Key > to).ToList()) { adapter.DestroyItem(this, kv.Key, kv.Value); items.Remove(kv.Key); }
			for (int i = from; i <= to; i++) if (!items.ContainsKey(i)) items[i] = adapter.InstantiateItem(this, i);
			Java.Lang.Object primary;
			if (items.TryGetValue(current, out primary)) adapter.SetPrimaryItem(this, current, primary);
			adapter.FinishUpdate(this);
			// Pages are not laid out side by side: only the current page's view is shown, and
			// PageMargin and GetPageWidth are ignored.
			for (int c = 0; c < ChildCount; c++)
			{
				var child = GetChildAt(c);
				var page = items.FirstOrDefault(kv => adapter.IsViewFromObject(child, kv.Value));
				child.Visibility = page.Value != null && page.Key == current ? ViewStates.Visible : ViewStates.Invisible;
			}
		}

		/// <summary>
		/// Always returns true, even when the page cannot move, unlike the support library.
		/// </summary>
		public bool ArrowScroll(int direction) { SetCurrentItem(current + (direction == 66 || direction == 2 ? 1 : -1), true); return true; }
	}
}
