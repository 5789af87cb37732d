/*
 * A list view for MvvmCross binding whose items come from a PullToRefreshAdapter, which the base
 * list view wraps in a header adapter. The constructor reads the item template id from the layout
 * attributes, installs the adapter and hooks the base click events. After that, ItemsSource,
 * ItemTemplateId and the two command properties all work through that adapter. A click or long
 * click unwraps the bound object at the tapped position and hands it to the matching command.
 */
using System;
using System.Collections;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Widget;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Droid;
using global::Nortaren.Mobile.Droid.Adapters;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Attributes;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.ResourceHelpers;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Droid.Fragging;
using Java.Lang;
using Cirrious.MvvmCross.Binding.Droid;
using Cirrious.CrossCore.Platform;

namespace Nortaren.Mobile.Droid.Controls
{
	public class BindableListView : PullToRefreshBinfableListView
	{
		#region Constructors and Destructors

		/// <summary>
		/// Expects the context to be an MvxFragmentActivity, because that activity's binding
		/// context is handed to the new adapter.
		/// </summary>
		public BindableListView(Context context, IAttributeSet attrs)
			: this(
				context, 
				attrs, 
				new PullToRefreshAdapter(
				context, 
				(context as MvxFragmentActivity).BindingContext as IMvxAndroidBindingContext))
		{
		}

		public BindableListView(Context context, IAttributeSet attrs, PullToRefreshAdapter adapter)
			: base(context, attrs)
		{
			// Reads the list item template layout id from the MvvmCross list view attribute group
			// of the XML attributes.
			int itemTemplateId = MvxAttributeHelpers.ReadAttributeValue(
				context, 
				attrs, 
				MvxSingleton<IMvxAndroidBindingResource>.Instance.ListViewStylableGroupId, 
				MvxSingleton<IMvxAndroidBindingResource>.Instance.ListItemTemplateId);
			adapter.ItemTemplateId = itemTemplateId;

			Adapter = adapter;
			SetupItemClickListeners();
		}
		#endregion


		#region Public Properties
		/// <summary>
		/// Hides the base Adapter because the base returns the header wrapper. The getter unwraps
		/// it and returns null when no adapter is set.
		/// </summary>
		public new PullToRefreshAdapter Adapter
		{
			get
			{
				if (base.Adapter != null)
					return (base.Adapter as HeaderViewListAdapter).WrappedAdapter as PullToRefreshAdapter;
				return null;
			}
			set
			{
				// Setting the same instance does nothing. Replacing an adapter carries the old
				// items and template over to the new one, so bound data survives the swap.
				var oldAdapter = this.Adapter;
				if (oldAdapter == value)
					return;
				if ((oldAdapter != null) && (value != null))
				{
					value.ItemsSource = oldAdapter.ItemsSource;
					value.ItemTemplateId = oldAdapter.ItemTemplateId;
				}
				base.Adapter = value;
			}
		}

		[MvxSetToNullAfterBinding] 
		public new IEnumerable ItemsSource
		{
			// Goes straight to the adapter, so an adapter must already be installed, which both
			// constructors do.
			get { return Adapter.ItemsSource; }
			set { Adapter.ItemsSource = value; }
		}

		public int ItemTemplateId
		{
			get { return Adapter.ItemTemplateId; }
			set { Adapter.ItemTemplateId = value; }
		}

		public new ICommand ItemClick { get; set; }
		public new ICommand ItemLongClick { get; set; }
		
		#endregion
		

		#region Protected Members

		/// <summary>
		/// Forwards the base click and long click events to the command properties of the same
		/// names, which hide the base events. Each handler reads the command at click time, so
		/// later assignments to ItemClick or ItemLongClick take effect.
		/// </summary>
		protected void SetupItemClickListeners()
		{
			base.ItemClick +=
				(sender, args) => { ExecuteCommandOnItem(ItemClick, args.Position); };
			base.ItemLongClick +=
				(sender, args) => { ExecuteCommandOnItem(ItemLongClick, args.Position); };
		}

		/// <summary>
		/// Runs the command with the item's wrapped object as its parameter. Nothing happens when
		/// the command is null, the item is not an MvxJavaContainer, the wrapped object is null or
		/// CanExecute returns false.
		/// </summary>
		protected void ExecuteCommandOnItem(ICommand command, int position)
		{
			if (command == null)
				return;

			var item = Adapter.GetItem(position);
			var javaContainer = item as MvxJavaContainer;
			if (javaContainer == null)
				return;

			var dataContext = javaContainer.Object;
			if (dataContext == null)
				return;

			if (!command.CanExecute(dataContext))
				return;

			command.Execute(dataContext);
		}

		#endregion
	}
}
