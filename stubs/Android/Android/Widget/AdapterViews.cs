// Stand-in of the device (Mono.Android): adapter views (ListView, Spinner); their children are the adapter's item views, rebuilt on the UI thread when the data changes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

	public abstract class AdapterView : ViewGroup
	{
		public const int InvalidPosition = -1;
		public const long InvalidRowId = long.MinValue;
		// The most item views the stand-in builds for one adapter view.
		public static int MaxItemViews = 200;
		// How many rows count as visible for FirstVisiblePosition/LastVisiblePosition and Scroll.
		public static int VisibleRows = 10;

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}
		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
			public bool Handled { get; set; }
			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}
		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}

		sealed class Observer : DataSetObserver
		{
			readonly AdapterView owner;
			public Observer(AdapterView owner) { this.owner = owner; }
			public override void OnChanged() { owner.RequestPopulate(); }
			public override void OnInvalidated() { owner.RequestPopulate(); }
		}

		readonly Observer observer;
		IAdapter observed;
		bool populatePending;
		internal int selectedPosition = InvalidPosition;
		int reportedSelection = InvalidPosition;
		internal int firstPosition;

		protected AdapterView(Context context) : base(context) { observer = new Observer(this); }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { observer = new Observer(this); }
		protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { observer = new Observer(this); }
		protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { observer = new Observer(this); }

		internal abstract IAdapter CurrentAdapter { get; }
		internal void AdapterChanged()
		{
			if (observed != null) observed.UnregisterDataSetObserver(observer);
			observed = CurrentAdapter;
			if (observed != null) observed.RegisterDataSetObserver(observer);
			selectedPosition = observed != null && observed.Count > 0 && SelectsFirst ? 0 : InvalidPosition;
			firstPosition = 0;
			RequestPopulate();
		}
		internal virtual bool SelectsFirst { get { return false; } }

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		public int Count { get { var a = CurrentAdapter; return a != null ? a.Count : 0; } }
		public int SelectedItemPosition { get { return selectedPosition; } }
		public long SelectedItemId { get { return GetItemIdAtPosition(selectedPosition); } }
		public int FirstVisiblePosition { get { return firstPosition; } }
		/// <summary>
		/// Visible rows are a fixed count here, whatever the list's height; a device ListView
		/// counts the rows that its laid-out height actually holds.
		/// </summary>
		public int LastVisiblePosition { get { return Math.Min(Count, firstPosition + VisibleRows) - 1; } }
		public Java.Lang.Object GetItemAtPosition(int position) { var a = CurrentAdapter; return a != null && position >= 0 && position < a.Count ? a.GetItem(position) : null; }
		public long GetItemIdAtPosition(int position) { var a = CurrentAdapter; return a != null && position >= 0 && position < a.Count ? a.GetItemId(position) : InvalidRowId; }
		public int GetPositionForView(View view)
		{
			for (var v = view; v != null; v = v.Parent as View)
				if (v.Parent == this) return PositionOfChild(IndexOfChild(v));
			return InvalidPosition;
		}
		readonly List<int> childPositions = new List<int>();
		internal int PositionOfChild(int childIndex) { return childIndex >= 0 && childIndex < childPositions.Count ? childPositions[childIndex] : InvalidPosition; }
		internal View GetViewForPosition(int position) { return GetChildAt(childPositions.IndexOf(position)); }
		internal virtual bool Builds(int position) { return true; }

		public virtual void SetSelection(int position)
		{
			var count = Count;
			if (count == 0) return;
			selectedPosition = Math.Max(0, Math.Min(count - 1, position));
			firstPosition = Math.Max(0, Math.Min(selectedPosition, count - VisibleRows));
			RequestPopulate();
		}

		// The host's tap on an item (the device's click on a list row).
		public bool PerformItemClick(View view, int position, long id)
		{
			if (ItemClick == null) return false;
			ItemClick(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}
		public bool PerformItemLongClick(View view, int position, long id)
		{
			if (ItemLongClick == null) return false;
			var e = new ItemLongClickEventArgs(true, this, view, position, id);
			ItemLongClick(this, e);
			return e.Handled;
		}
		// The host's tap on item position of the list (its view, if built, goes with it).
		public bool PerformItemClick(int position) { return PerformItemClick(GetViewForPosition(position), position, GetItemIdAtPosition(position)); }

		// As on the device, only a list in a shown window is laid out; a list out of one is laid out when it is attached again.
		internal void RequestPopulate()
		{
			if (populatePending) return;
			populatePending = true;
			Looper.MainLooper.Post(() => { populatePending = false; if (Window != null) Populate(); else populateSkipped = true; });
		}
		bool populateSkipped;
		internal override void DispatchAttached(Window window)
		{
			base.DispatchAttached(window);
			if (populateSkipped) { populateSkipped = false; RequestPopulate(); }
		}

		internal virtual void Populate()
		{
			var adapter = CurrentAdapter;
			var old = new List<View>();
			for (int i = 0; i < ChildCount; i++) old.Add(GetChildAt(i));
			var oldTypes = new List<int>(oldItemTypes);
			RemoveAllViews();
			oldItemTypes.Clear();
			childPositions.Clear();
			if (selectedPosition >= Count) selectedPosition = Count > 0 && SelectsFirst ? Count - 1 : InvalidPosition;
			if (selectedPosition < 0 && Count > 0 && SelectsFirst) selectedPosition = 0;
			// Every item view up to MaxItemViews is built at once, whether on screen or not; a
			// device ListView builds only the rows that fit its height and recycles them as it
			// scrolls.
			var count = adapter != null ? Math.Min(adapter.Count, MaxItemViews) : 0;
			for (int p = 0; p < count; p++)
			{
				if (!Builds(p)) continue;
				var type = adapter.GetItemViewType(p);
				View convert = null;
				for (int j = 0; j < old.Count; j++)
					if (old[j] != null && j < oldTypes.Count && oldTypes[j] == type && type >= 0) { convert = old[j]; old[j] = null; break; }
				var view = adapter.GetView(p, convert, this);
				if (view == null) continue;
				if (view.Parent != null) ((ViewGroup)view.Parent).RemoveView(view);
				AddView(view, -1, view.LayoutParameters ?? new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
				oldItemTypes.Add(type);
				childPositions.Add(p);
			}
			AfterPopulate();
			// A spinner reports its selection after each layout that changed it, the first one included, as on the device.
			if (SelectsFirst && selectedPosition != reportedSelection)
			{
				reportedSelection = selectedPosition;
				if (selectedPosition >= 0) { if (ItemSelected != null) ItemSelected(this, new ItemSelectedEventArgs(this, GetViewForPosition(selectedPosition), selectedPosition, SelectedItemId)); }
			}
		}
		readonly List<int> oldItemTypes = new List<int>();
		internal virtual void AfterPopulate() { }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p != null; }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return p; }
	}

	public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public abstract T Adapter { get; set; }
	}

	public abstract class AbsListView : AdapterView<IListAdapter>
	{
		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			/// <summary>
			/// The view type is dropped here; a device keeps it in the params' viewType field for
			/// recycling.
			/// </summary>
			public LayoutParams(int width, int height, int viewType) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public LayoutParams(Context context, IAttributeSet attrs) : base(context, attrs) { }
		}
		public class ScrollEventArgs : EventArgs
		{
			public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount) { View = view; FirstVisibleItem = firstVisibleItem; VisibleItemCount = visibleItemCount; TotalItemCount = totalItemCount; }
			public AbsListView View { get; private set; }
			public int FirstVisibleItem { get; private set; }
			public int VisibleItemCount { get; private set; }
			public int TotalItemCount { get; private set; }
		}
		public class ScrollStateChangedEventArgs : EventArgs
		{
			public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { View = view; ScrollState = scrollState; }
			public AbsListView View { get; private set; }
			public ScrollState ScrollState { get; private set; }
		}


		protected AbsListView(Context context) : base(context) { }
		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AbsListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public event EventHandler<ScrollEventArgs> Scroll;
		public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;
		public void InvalidateViews() { RequestPopulate(); }

		// The host's scroll: the list moves so that position is the first visible row, then comes to rest.
		public void ScrollToPosition(int position) { RaiseScrollState(ScrollState.TouchScroll); SetSelection(position); Post(() => RaiseScrollState(ScrollState.Idle)); }
		void RaiseScrollState(ScrollState state)
		{
			if (ScrollStateChanged != null) ScrollStateChanged(this, new ScrollStateChangedEventArgs(this, state));
		}
		internal override void AfterPopulate()
		{
			var total = Count;
			var visible = Math.Max(0, Math.Min(total - firstPosition, VisibleRows));
			if (Scroll != null) Scroll(this, new ScrollEventArgs(this, firstPosition, visible, total));
		}
		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }
		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent); }
		internal override bool IsVertical { get { return true; } }
	}

	public class ListView : AbsListView
	{
		public class FixedViewInfo : Java.Lang.Object
		{
			public View View { get; set; }
			public Java.Lang.Object Data { get; set; }
			public bool IsSelectable { get; set; }
		}

		readonly List<FixedViewInfo> headers = new List<FixedViewInfo>(), footers = new List<FixedViewInfo>();
		IListAdapter adapter;

		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public override IListAdapter Adapter
		{
			get { return adapter; }
			set { adapter = value != null && (headers.Count > 0 || footers.Count > 0) ? new HeaderViewListAdapter(headers, footers, value) : value; AdapterChanged(); }
		}
		internal override IAdapter CurrentAdapter { get { return adapter; } }

		public void AddHeaderView(View v) { AddHeaderView(v, null, true); }
		public void AddHeaderView(View v, Java.Lang.Object data, bool isSelectable) { headers.Add(new FixedViewInfo { View = v, Data = data, IsSelectable = isSelectable }); Rewrap(); }
		public void AddFooterView(View v) { AddFooterView(v, null, true); }
		public void AddFooterView(View v, Java.Lang.Object data, bool isSelectable) { footers.Add(new FixedViewInfo { View = v, Data = data, IsSelectable = isSelectable }); Rewrap(); }
		public int HeaderViewsCount { get { return headers.Count; } }
		void Rewrap()
		{
			if (adapter == null) return;
			var inner = adapter is HeaderViewListAdapter ? ((HeaderViewListAdapter)adapter).WrappedAdapter : adapter;
			adapter = headers.Count > 0 || footers.Count > 0 ? new HeaderViewListAdapter(headers, footers, inner) : inner;
			AdapterChanged();
		}

	}


	public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
	{
		ISpinnerAdapter adapter;
		protected AbsSpinner(Context context) : base(context) { }
		protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AbsSpinner(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected AbsSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public override ISpinnerAdapter Adapter { get { return adapter; } set { adapter = value; AdapterChanged(); } }
		internal override IAdapter CurrentAdapter { get { return adapter; } }
		internal override bool SelectsFirst { get { return true; } }

		// A spinner shows only its selected item; GetDropDownView builds the others when the host opens it.
		internal override bool Builds(int position) { return position == selectedPosition; }
		public View GetDropDownView(int position) { return adapter != null ? adapter.GetDropDownView(position, null, this) : null; }
	}

	public class Spinner : AbsSpinner
	{
		public Spinner(Context context) : base(context) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Spinner(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
