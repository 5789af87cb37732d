/*
 * Flattens a grouped list into one flat items source for an MvvmCross list, recording a layout
 * template for every row. The grouped list has an optional list header, sections of header, items
 * and footer, and an optional list footer. Callers set Sections, Header, Footer and the template
 * resources, then call FlatItems. FlatItems rebuilds the flat lists and the template-to-view-type
 * map, then refreshes the list. Android then asks GetItemViewType and GetView per position, and
 * both read the flat template list. Each new row is a MyMvxListItemView, which can show a checked
 * state.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.Mobile.Droid.Views;

namespace Nortaren.Mobile.Droid.Adapters
{
	public class BindableGroupListAdapter : MvxAdapter
	{
		#region Fields

		private int viewTypesCount = 0;
		private readonly Context context;
		private readonly IMvxAndroidBindingContext bindingContext;
		/// <summary>
		/// Runs parallel to flattnedTemplatelList: index i here holds a row's view model, and index
		/// i there holds the layout resource for that row.
		/// </summary>
		private List<object> flattnedViewModelList = new List<object>();
		private List<int> flattnedTemplatelList = new List<int>();
		/// <summary>
		/// Maps each distinct layout resource to a dense view type number counted from 0, since
		/// Android needs view types below ViewTypeCount.
		/// </summary>
		private Dictionary<int, int> viewTypeIndexDict = new Dictionary<int, int>();

		#endregion

		#region Constructors, Destructors

		public BindableGroupListAdapter(Context context)
			:base(context)
		{
			this.context = context;
			// This constructor needs context to be a FragmentContainer, whose BindingContext
			// supplies the inflater that CreateBindableView later uses.
			this.bindingContext =
				(IMvxAndroidBindingContext)((context as FragmentContainer).BindingContext);
		}


		public BindableGroupListAdapter(Context context, IMvxAndroidBindingContext bindingContext)
			: base(context, bindingContext)
		{
			this.context = context;
			this.bindingContext = bindingContext;
		}
		#endregion
		#region Properties

		public List<BindableGroupListViewSection> Sections
		{
			get; set;
		}

		public MvxViewModel Header
		{
			get; set;
		}

		public MvxViewModel Footer
		{
			get; set;
		}

		public int HeaderTemplateResource
		{
			get; set;
		}
		public int FooterTemplateResource
		{
			get; set;
		}
	
		#endregion

		#region Methods

		public override int ViewTypeCount
		{
			get
			{
				// Upper bound on the distinct layouts: list header and footer plus three per
				// section. For example, 4 sections give 14, even if fewer template ids are really
				// used.
				return (2 + Sections.Count * 3);
			}
		}

		public void FlatItems()
		{
			this.flattnedViewModelList.Clear ();
			this.flattnedTemplatelList.Clear ();
			this.viewTypeIndexDict.Clear ();
			this.viewTypesCount = 0;
			if (Header != null)
			{
				AddItem(Header, HeaderTemplateResource);
			}
			if (Sections != null)
			{
				foreach(var section in Sections)
				{
					if (section.Items != null)
					{
						// Checks for at least one item without counting them; an empty section is
						// skipped entirely, including its header and footer.
						if (section.Items.GetEnumerator().MoveNext())
						{
							if (section.Header != null)
							{
								AddItem(section.Header, section.HeaderTemplateResource);
							}
							foreach (var item in section.Items)
							{
								AddItem(item, section.ItemTemplateResource);
							}
							if (section.Footer != null)
							{
								AddItem(section.Footer, section.FooterTemplateResource);
							}
						}
					}
				}
			}
			if (Footer != null)
			{
				AddItem(Footer, FooterTemplateResource);
			}
			// Hands the flat list to MvxAdapter and tells the list to redraw. Changes to Sections,
			// Header or Footer show up only after FlatItems runs again.
			this.SetItemsSource(flattnedViewModelList);
			this.NotifyDataSetChanged();
		}

		public override int GetItemViewType(int position)
		{
			return this.viewTypeIndexDict[flattnedTemplatelList[position]];
		}

		protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
		{
			// Ignores the incoming templateId and uses the row's own layout from the flattened
			// list, so the rows of one list can use different layouts.
			return base.GetView(position, convertView, parent, flattnedTemplatelList[position]);
		}

		protected override View GetBindableView(View convertView, object source, int templateId)
		{
			return base.GetBindableView(convertView, source, templateId);
		}

		protected override IMvxListItemView CreateBindableView(object dataContext, int templateId)
		{
			// Rows are created as MyMvxListItemView so that a ListView in a choice mode can mark
			// them as checked.
			return new MyMvxListItemView(context, bindingContext.LayoutInflater, dataContext, templateId);
		}

		private void AddItem(object viewModel, int tepmlateId)
		{
			this.flattnedViewModelList.Add(viewModel);
			this.flattnedTemplatelList.Add(tepmlateId);
			if (!this.viewTypeIndexDict.ContainsKey(tepmlateId))
			{
				// A template not seen before gets the current count as its type. For example, rows
				// with layouts A, B, C, C, A get types 0, 1, 2, 2, 0, and viewTypesCount ends at
				// 3.
				this.viewTypeIndexDict.Add(tepmlateId, this.viewTypesCount);
				this.viewTypesCount++;
			}
		}

		#endregion
	}

	class MyMvxListItemView : MvxListItemView, ICheckable
	{
		private bool mChecked;
		public MyMvxListItemView(Context context, global::Cirrious.MvvmCross.Binding.Droid.Views.IMvxLayoutInflater layoutInflater, object dataContext, int templateId) : base(context, layoutInflater, dataContext, templateId)
		{
		}

		public bool Checked
		{
			get
			{
				return mChecked;
			}

			set
			{
				// Refreshes the drawable state only when the value really changes; the refresh
				// leads Android to call OnCreateDrawableState.
				if (value != mChecked)
				{
					mChecked = value;
					RefreshDrawableState();
				}
			}
		}

		public void Toggle()
		{
			Checked = !mChecked;
		}

		private static readonly int[] CHECKED_STATE_SET =
			{
				Android.Resource.Attribute.StateChecked
			};


		protected override int[] OnCreateDrawableState(int extraSpace)
		{
			// Asks the base for one extra slot so that state_checked fits when merged in;
			// selectors in the row's background can then draw a checked look.
			var drawableState = base.OnCreateDrawableState(extraSpace + 1);
			if (Checked)
				MergeDrawableStates(drawableState, CHECKED_STATE_SET);
			return drawableState;
		}
	}
}
