// Stand-in of the device (Mono.Android): adapters (BaseAdapter, ArrayAdapter, HeaderViewListAdapter) and the data-set observers that adapter views listen with.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Views;

namespace Android.Database
{
	public abstract class DataSetObserver : Java.Lang.Object
	{
		public virtual void OnChanged() { }
		public virtual void OnInvalidated() { }
	}
}

namespace Android.Widget
{
	public interface IAdapter
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		int GetItemViewType(int position);
		View GetView(int position, View convertView, ViewGroup parent);
		bool HasStableIds { get; }
		bool IsEmpty { get; }
		int ViewTypeCount { get; }
		void RegisterDataSetObserver(DataSetObserver observer);
		void UnregisterDataSetObserver(DataSetObserver observer);
	}

	public interface IListAdapter : IAdapter { bool AreAllItemsEnabled(); bool IsEnabled(int position); }
	public interface ISpinnerAdapter : IAdapter { View GetDropDownView(int position, View convertView, ViewGroup parent); }

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		readonly List<DataSetObserver> observers = new List<DataSetObserver>();

		protected BaseAdapter() { }
		protected BaseAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) { return GetView(position, convertView, parent); }
		public virtual int GetItemViewType(int position) { return 0; }
		public virtual int ViewTypeCount { get { return 1; } }
		public virtual bool HasStableIds { get { return false; } }
		public virtual bool IsEmpty { get { return Count == 0; } }
		public virtual bool AreAllItemsEnabled() { return true; }
		public virtual bool IsEnabled(int position) { return true; }

		public virtual void RegisterDataSetObserver(DataSetObserver observer) { lock (observers) observers.Add(observer); }
		public virtual void UnregisterDataSetObserver(DataSetObserver observer) { lock (observers) observers.Remove(observer); }
		public virtual void NotifyDataSetChanged() { DataSetObserver[] copy; lock (observers) copy = observers.ToArray(); foreach (var o in copy) o.OnChanged(); }
		public virtual void NotifyDataSetInvalidated() { DataSetObserver[] copy; lock (observers) copy = observers.ToArray(); foreach (var o in copy) o.OnInvalidated(); }
	}

	// Shows each item's text in a TextView made from the given layout (its root, or its view of the given id).
	public class ArrayAdapter : BaseAdapter
	{
		readonly IList items;
		readonly int resource, textViewId;

		public ArrayAdapter(Context context, int resource, IList objects) : this(context, resource, 0, objects) { }
		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList objects)
		{
			Context = context; this.resource = resource; textViewId = textViewResourceId; items = objects ?? new List<object>();
		}

		public Context Context { get; private set; }
		public override int Count { get { return items.Count; } }
		public override Java.Lang.Object GetItem(int position) { return Java.Lang.Object.Wrap(items[position]); }
		public override long GetItemId(int position) { return position; }
		public override View GetView(int position, View convertView, ViewGroup parent) { return Make(position, convertView, parent, resource); }
		public override View GetDropDownView(int position, View convertView, ViewGroup parent) { return Make(position, convertView, parent, resource); }

		View Make(int position, View convertView, ViewGroup parent, int layout)
		{
			var view = convertView ?? LayoutInflater.From(Context).Inflate(layout, parent, false);
			var text = textViewId == 0 ? view as TextView : view.FindViewById<TextView>(textViewId);
			if (text == null) throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
			var item = items[position];
			// A null item shows as empty text here; a device ArrayAdapter calls toString on it and
			// throws.
			text.Text = item != null ? item.ToString() : "";
			return view;
		}
	}

	// The adapter a ListView shows when it has header or footer views: headers, then the wrapped adapter's items, then footers.
	public class HeaderViewListAdapter : Java.Lang.Object, IListAdapter
	{
		readonly IList<ListView.FixedViewInfo> headers, footers;
		readonly IListAdapter adapter;

		public HeaderViewListAdapter(IList<ListView.FixedViewInfo> headerViewInfos, IList<ListView.FixedViewInfo> footerViewInfos, IListAdapter adapter)
		{
			headers = headerViewInfos ?? new List<ListView.FixedViewInfo>(); footers = footerViewInfos ?? new List<ListView.FixedViewInfo>(); this.adapter = adapter;
		}

		public IListAdapter WrappedAdapter { get { return adapter; } }
		public int HeadersCount { get { return headers.Count; } }
		public int FootersCount { get { return footers.Count; } }
		int Inner { get { return adapter != null ? adapter.Count : 0; } }
		public int Count { get { return headers.Count + Inner + footers.Count; } }
		public bool IsEmpty { get { return Inner == 0; } }
		public bool HasStableIds { get { return adapter != null && adapter.HasStableIds; } }
		public int ViewTypeCount { get { return adapter != null ? adapter.ViewTypeCount : 1; } }
		/// <summary>
		/// Headers and footers are left out of this check here; a device answers false when any of
		/// them was added as not selectable.
		/// </summary>
		public bool AreAllItemsEnabled() { return adapter == null || adapter.AreAllItemsEnabled(); }
		public bool IsEnabled(int position)
		{
			if (position < headers.Count) return headers[position].IsSelectable;
			if (position - headers.Count < Inner) return adapter.IsEnabled(position - headers.Count);
			return footers[position - headers.Count - Inner].IsSelectable;
		}
		public Java.Lang.Object GetItem(int position)
		{
			if (position < headers.Count) return headers[position].Data;
			if (position - headers.Count < Inner) return adapter.GetItem(position - headers.Count);
			return footers[position - headers.Count - Inner].Data;
		}
		public long GetItemId(int position) { var p = position - headers.Count; return p >= 0 && p < Inner ? adapter.GetItemId(p) : -1; }
		public int GetItemViewType(int position) { var p = position - headers.Count; return p >= 0 && p < Inner ? adapter.GetItemViewType(p) : -2; }
		public View GetView(int position, View convertView, ViewGroup parent)
		{
			if (position < headers.Count) return headers[position].View;
			if (position - headers.Count < Inner) return adapter.GetView(position - headers.Count, convertView, parent);
			return footers[position - headers.Count - Inner].View;
		}
		public void RegisterDataSetObserver(DataSetObserver observer) { if (adapter != null) adapter.RegisterDataSetObserver(observer); }
		public void UnregisterDataSetObserver(DataSetObserver observer) { if (adapter != null) adapter.UnregisterDataSetObserver(observer); }
	}
}
