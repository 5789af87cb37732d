/*
 * A BaseAdapter that draws list rows from an IList through a caller-supplied callback, and redraws
 * when the list is replaced or, for observable lists, changed. Setting ItemsSource moves the
 * CollectionChanged subscription from the old list to the new one and calls Refresh, which raises
 * NotifyDataSetChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Java.Lang;

namespace Nortaren.Mobile.Droid.Views
{
    public class GenericListAdapter<TItem> : BaseAdapter
    {
        private IList<TItem> _ItemsSource;

        /// <summary>
        /// Wraps a one-argument callback into the four-argument form, ignoring the recycled view,
        /// parent and position.
        /// </summary>
        public GenericListAdapter(Func<TItem, View> createItemViewFunc)
        {
            ItemViewFunc = (item, exisitingItemView, parent, index) => createItemViewFunc(item);
        }

        public GenericListAdapter(Func<TItem, View, ViewGroup, int, View> createItemViewFunc)
        {
            ItemViewFunc = createItemViewFunc;
        }

        /// <summary>
        /// Leaves ItemViewFunc null, so GetView returns null until it is set.
        /// </summary>
        public GenericListAdapter()
        {
        }

        public Func<TItem, View, ViewGroup, int, View> ItemViewFunc { get; set; }
        public IList<TItem> ItemsSource
        {
            get
            {
                return this._ItemsSource;
            }

            set
            {
                // Assigning the same list again returns early, without resubscribing or
                // refreshing.
                if (this._ItemsSource == value)
                {
                    return;
                }

                if (this._ItemsSource is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)this._ItemsSource).CollectionChanged -= this.ItemsSource_CollectionChanged;

                this._ItemsSource = value;

                if (this._ItemsSource is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)this._ItemsSource).CollectionChanged += this.ItemsSource_CollectionChanged;

                this.Refresh();
            }
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnItemsCollectionChanged(e);
        }

        /// <summary>
        /// Subclasses can override this; the default redraws the whole list for any kind of change.
        /// </summary>
        protected virtual void OnItemsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            this.Refresh();
        }

        public void Refresh()
        {
            this.NotifyDataSetChanged();
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (this.ItemViewFunc == null)
            {
                return null;
            }

            // Without a source the callback receives default(TItem), which is null for reference
            // types.
            var item = this.ItemsSource != null ? this.ItemsSource[position] : default(TItem);

            var view = this.ItemViewFunc(item, convertView, parent, position);
            // Each row is forced to match-parent width (-1) and wrap-content height (-2).
            view.LayoutParameters = new AbsListView.LayoutParams(-1, -2);
            
            return view;
        }

        public override int Count
        {
            get
            {
                return this.ItemsSource != null ? this.ItemsSource.Count : 0;
            }
        }
    }
}
