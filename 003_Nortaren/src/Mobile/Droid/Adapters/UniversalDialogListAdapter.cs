/*
 * Backs a checkable dialog list. GetView binds new or reused TItemControl rows to items and works
 * out their checked state from checkedItems. Each row's CheckedChange goes to OnCheckedChange,
 * which updates checkedItems, redraws all rows and raises SelectionChanged. The isBinding flag
 * separates real taps from change events that the control raises while a row is being bound.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Nortaren.Mobile.Droid.Controls.Dialogs;

namespace Nortaren.Mobile.Droid.Adapters
{
	/// <summary>
	/// The rows of a selection dialog, one TItemControl per item, checked as the items are selected.
	/// Several items: the select-all item (if any) comes first, is checked while nothing else is and
	/// unchecks the others; CheckedList never holds it. Single item: a tapped row becomes the only checked
	/// one and SelectionChanged is raised.
	/// </summary>
	public class UniversalDialogListAdapter<TItemControl, TItemDataModel> : BaseAdapter
		where TItemControl : View, IDialogListItemControl<TItemDataModel>, new()
	{
		private readonly Context context;
		private readonly List<TItemDataModel> items;
		private readonly List<TItemDataModel> checkedItems;
		private readonly bool hasSelectAllItem;
		private readonly bool isSingleSelection;
		private bool isBinding;

		public UniversalDialogListAdapter(Context context, List<TItemDataModel> sourceItems, List<TItemDataModel> selectedItems, TItemDataModel selectAllItem)
		{
			this.context = context;
			// Both lists are copied, so later changes to the caller's lists do not reach the
			// adapter.
			items = new List<TItemDataModel>(sourceItems);
			checkedItems = new List<TItemDataModel>(selectedItems);
			hasSelectAllItem = selectAllItem != null;
			// Inserting at index 0 shifts every source item down one position; IsSelectAll depends
			// on this.
			if (hasSelectAllItem)
				items.Insert(0, selectAllItem);
		}

		public UniversalDialogListAdapter(Context context, List<TItemDataModel> sourceItems, TItemDataModel selectedItem)
		{
			this.context = context;
			items = new List<TItemDataModel>(sourceItems);
			checkedItems = new List<TItemDataModel>();
			if (selectedItem != null)
				checkedItems.Add(selectedItem);
			// hasSelectAllItem stays false here, so no row is treated as select-all in single
			// mode.
			isSingleSelection = true;
		}

		public event EventHandler SelectionChanged;

		public IEnumerable<TItemDataModel> CheckedList
		{
			// Returns a snapshot array, so callers cannot modify checkedItems through it.
			get { return checkedItems.ToArray(); }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return Java.Lang.Object.Wrap(items[position]);
		}

		public override long GetItemId(int position)
		{
			// Using the position as the id works because items never changes after construction.
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var control = convertView as TItemControl;
			if (control == null)
			{
				// The handler is attached only when a control is created. A reused row keeps its
				// handler and finds its item through Position, which is why Position is reset on
				// every bind.
				control = (TItemControl)Activator.CreateInstance(typeof(TItemControl), context);
				control.CheckedChange += (sender, e) => OnCheckedChange((TItemControl)sender, e.IsChecked);
			}
			// If setting Checked raises CheckedChange, isBinding makes OnCheckedChange ignore it,
			// so drawing a row never changes the selection.
			isBinding = true;
			control.Position = position;
			control.DataModel = items[position];
			// The select-all row is checked exactly when checkedItems is empty. For example,
			// unchecking the last item shows select-all as checked again after the redraw.
			control.Checked = IsSelectAll(position) ? checkedItems.Count == 0 : checkedItems.Contains(items[position]);
			isBinding = false;
			return control;
		}

		private bool IsSelectAll(int position)
		{
			return hasSelectAllItem && position == 0;
		}

		private void OnCheckedChange(TItemControl control, bool isChecked)
		{
			if (isBinding)
				return;
			var item = items[control.Position];
			if (isSingleSelection)
			{
				// In single mode a tap replaces the whole selection and isChecked is ignored, so
				// tapping the checked row keeps it checked.
				checkedItems.Clear();
				checkedItems.Add(item);
			}
			else if (IsSelectAll(control.Position))
			{
				// Unchecking select-all changes nothing. The redraw recomputes its state, so it
				// stays checked while checkedItems is empty.
				if (isChecked)
					checkedItems.Clear();
			}
			else if (isChecked)
				checkedItems.Add(item);
			else
				checkedItems.Remove(item);
			// Rebinds every row so that the select-all row and the previously checked row reflect
			// the new checkedItems.
			NotifyDataSetChanged();
			if (SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}
	}
}
