/*
 * Wraps a BindableGroupListAdapter created in the constructor and forwards the sections, list
 * header, list footer and their templates to it. Each setter calls FlatItems afterwards, so the
 * adapter rebuilds its flattened rows from the new value. Row taps are mapped back to the
 * adapter's raw item and passed to the ItemClick command.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Widget;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Droid.Adapters;

namespace Nortaren.Mobile.Droid.Controls
{
	/// <summary>
	/// A list of sections (header, items, footer each with its own template) between a list header and a
	/// list footer; ItemClick runs with the tapped row's view model.
	/// </summary>
	public class BindableGroupListView : ListView
	{
		private readonly BindableGroupListAdapter adapter;

		public BindableGroupListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			adapter = new BindableGroupListAdapter(context) { Sections = new List<BindableGroupListViewSection>() };
			Adapter = adapter;
			// Subscribes to the base ListView event. The public ItemClick below hides it with a
			// command property, so a binding sets a command rather than an event handler.
			base.ItemClick += (sender, args) =>
			{
				var item = adapter.GetRawItem(args.Position);
				// CanExecute receives the same tapped item, so a command can refuse particular
				// rows.
				if (ItemClick != null && ItemClick.CanExecute(item))
					ItemClick.Execute(item);
			};
		}

		public new ICommand ItemClick { get; set; }

		public List<BindableGroupListViewSection> Sections
		{
			get { return adapter.Sections; }
			set
			{
				// Null becomes an empty list, so the adapter never holds a null Sections list.
				adapter.Sections = value ?? new List<BindableGroupListViewSection>();
				adapter.FlatItems();
			}
		}

		public MvxViewModel Header
		{
			get { return adapter.Header; }
			set
			{
				adapter.Header = value;
				adapter.FlatItems();
			}
		}

		public MvxViewModel Footer
		{
			get { return adapter.Footer; }
			set
			{
				adapter.Footer = value;
				adapter.FlatItems();
			}
		}

		public int HeaderTemplateResource
		{
			get { return adapter.HeaderTemplateResource; }
			set
			{
				adapter.HeaderTemplateResource = value;
				adapter.FlatItems();
			}
		}

		public int FooterTemplateResource
		{
			get { return adapter.FooterTemplateResource; }
			set
			{
				adapter.FooterTemplateResource = value;
				adapter.FlatItems();
			}
		}
	}
}
