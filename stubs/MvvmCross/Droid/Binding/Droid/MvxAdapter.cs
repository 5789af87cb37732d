// Stand-in for MvvmCross 3 (Droid binding): the list adapter over a bound ItemsSource. Each item gets a view made from
// the item template and bound to the item (a convert view of the same template is rebound); with no template the
// item's text is shown. Setting the same source again, or a change of an INotifyCollectionChanged source, refreshes
// the list (the latter on the UI thread).
using System;
using System.Collections;
using System.Collections.Specialized;
using Android.Content;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Droid;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.ExtensionMethods;

namespace Cirrious.MvvmCross.Binding.Droid.Views
{
	public interface IMvxListItemView
	{
		int TemplateId { get; }
		View Content { get; }
		object DataContext { get; set; }
	}

	public class MvxAdapter : BaseAdapter
	{
		private IEnumerable itemsSource;

		// Uses the binding context whose layout is being inflated, else the one of the context (an activity).
		public MvxAdapter(Context context)
			: this(context, MvxAndroidBindingContext.Current ?? (context as IMvxBindingContextOwner)?.BindingContext as IMvxAndroidBindingContext)
		{
		}

		public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
		{
			Context = context;
			BindingContext = bindingContext;
		}

		public Context Context { get; private set; }
		public IMvxAndroidBindingContext BindingContext { get; private set; }
		public int ItemTemplateId { get; set; }
		public int DropDownItemTemplateId { get; set; }

		public IEnumerable ItemsSource
		{
			get { return itemsSource; }
			set { SetItemsSource(value); }
		}

		protected virtual void SetItemsSource(IEnumerable value)
		{
			// Setting the same source again refreshes the list here; the MvvmCross adapter returns
			// without a refresh unless its ReloadOnAllItemsSourceSets is set.
			if (ReferenceEquals(itemsSource, value))
			{
				NotifyDataSetChanged();
				return;
			}
			var old = itemsSource as INotifyCollectionChanged;
			if (old != null)
				old.CollectionChanged -= OnItemsSourceCollectionChanged;
			itemsSource = value;
			var observable = itemsSource as INotifyCollectionChanged;
			// The handler is subscribed strongly, so the source keeps this adapter alive; the
			// MvvmCross adapter subscribes through a weak subscription.
			if (observable != null)
				observable.CollectionChanged += OnItemsSourceCollectionChanged;
			NotifyDataSetChanged();
		}

		private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			IMvxMainThreadDispatcher dispatcher;
			if (Mvx.TryResolve(out dispatcher))
				dispatcher.RequestMainThreadAction(NotifyDataSetChanged);
			else
				NotifyDataSetChanged();
		}

		public override int Count
		{
			get { return itemsSource == null ? 0 : itemsSource.Count(); }
		}

		public object GetRawItem(int position)
		{
			return itemsSource == null || position < 0 || position >= Count ? null : itemsSource.ElementAt(position);
		}

		public int GetPosition(object item)
		{
			var position = 0;
			if (itemsSource != null)
				foreach (var candidate in itemsSource)
				{
					if (Equals(candidate, item))
						return position;
					position++;
				}
			return -1;
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return new MvxJavaContainer(GetRawItem(position));
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			return GetView(position, convertView, parent, ItemTemplateId);
		}

		protected virtual View GetView(int position, View convertView, ViewGroup parent, int templateId)
		{
			return GetBindableView(convertView, GetRawItem(position), templateId);
		}

		public override View GetDropDownView(int position, View convertView, ViewGroup parent)
		{
			return GetBindableView(convertView, GetRawItem(position), DropDownItemTemplateId != 0 ? DropDownItemTemplateId : ItemTemplateId);
		}

		protected virtual View GetBindableView(View convertView, object source, int templateId)
		{
			if (templateId == 0)
			{
				// With no template, this stub shows ToString() in a bare TextView; MvvmCross
				// inflates Android's simple_list_item_1 layout and sets the text of its text view
				// instead.
				var text = convertView as TextView ?? new TextView(Context);
				text.Text = source == null ? "" : source.ToString();
				return text;
			}
			var reusable = convertView as IMvxListItemView;
			if (reusable != null && reusable.TemplateId == templateId)
			{
				reusable.DataContext = source;
				return convertView;
			}
			return (View)CreateBindableView(source, templateId);
		}

		protected virtual IMvxListItemView CreateBindableView(object dataContext, int templateId)
		{
			return new MvxListItemView(Context, BindingContext != null ? BindingContext.LayoutInflater : null, dataContext, templateId);
		}
	}

	// One list item: the item template inflated inside a frame and bound to the item.
	public class MvxListItemView : FrameLayout, IMvxListItemView, IMvxBindingContextOwner
	{
		public MvxListItemView(Context context, IMvxLayoutInflater layoutInflater, object dataContext, int templateId)
			: base(context)
		{
			TemplateId = templateId;
			var bindingContext = new MvxAndroidBindingContext(context, layoutInflater, dataContext);
			BindingContext = bindingContext;
			bindingContext.BindingInflate(templateId, this);
		}

		public IMvxBindingContext BindingContext { get; set; }
		public int TemplateId { get; private set; }

		public View Content
		{
			get { return ChildCount > 0 ? GetChildAt(0) : null; }
		}

		public object DataContext
		{
			get { return BindingContext.DataContext; }
			set { BindingContext.DataContext = value; }
		}
	}
}
