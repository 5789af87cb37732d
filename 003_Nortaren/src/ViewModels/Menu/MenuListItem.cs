/*
 * Models one side-menu entry: its settings plus a list of TabItem objects whose badge counts it
 * totals. AddTab makes each tab's IndicatorChanged re-raise on this item. UpdateIndicatorValue
 * recomputes each tab's count from stored favorites and raises one IndicatorChanged if any count
 * moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ViewModels.Menu
{
	public class MenuListItem : MvxNotifyPropertyChanged
	{
		private bool isSelected;
		
		public event EventHandler IndicatorChanged;

		public int Id
		{
			get;
			set;
		}

		public int XmlId
		{
			get;
			set;
		}

		public string Title
		{
			get;
			set;
		}

		public string IconUrl
		{
			get;
			set;
		}

		/// <summary>
		/// This is computed on every read and raises no change notification, so callers raise
		/// "IndicatorValue" by hand.
		/// </summary>
		public int IndicatorValue
		{
			get
			{
				return Tabs.Sum(x => x.IndicatorValue);
			}
		}

		public bool ShowPageBanners
		{
			get;
			set;
		}

		public bool ShowBarBanners
		{
			get;
			set;
		}

		public long? PageBannerId
		{
			get;
			set;
		}

		public long? BarBannerId
		{
			get;
			set;
		}

		public int StartTabIndex
		{
			get;
			set;
		}

		public void AddTab(TabItem tab)
		{
			tab.IndicatorChanged += OnTabIndicatorChanged;

			tabs.Add(tab);
		}

		public IEnumerable<TabItem> Tabs
		{
			get
			{
				return tabs;
			}
		}

		public void UpdateIndicatorValue()
		{
			bool changed = false;

			foreach(var item in tabs)
			{
				// Tabs update silently, and the non-short-circuit |= visits every tab. This gives
				// one event here instead of one per changed tab.
				changed |= item.UpdateIndicatorValue(GetIndicatorValue(item.NavigatingParams), false);
			}

			if(changed && IndicatorChanged != null)
				IndicatorChanged(this, EventArgs.Empty);
		}

		#region Server fields
		public string BackgroundColor
		{
			get;
			set;
		}

		public bool AutorizeAccessOnly
		{
			get;
			set;
		}

		public bool UnautorizeAccessOnly
		{
			get;
			set;
		}
		#endregion

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}

			set
			{
				isSelected = value;

				// This is raised on every set, even when the value is unchanged.
				RaisePropertyChanged(() => IsSelected);
			}
		}

		private int GetIndicatorValue(Dictionary<string, string> navigatingParams)
		{
			string isFavoritesView;
			string typeKey;

			// The XOR returns 0 only when typeKey is present but null or empty. An absent typeKey
			// gives true^true=false and counts every favorite. For example, isFavoritesView "TRUE"
			// with no typeKey counts the whole collection.
			if(!navigatingParams.TryGetValue("isFavoritesView", out isFavoritesView) || 
			   !bool.TrueString.Equals(isFavoritesView, StringComparison.InvariantCultureIgnoreCase) ||
			   !navigatingParams.TryGetValue("typeKey", out typeKey) ^ string.IsNullOrEmpty(typeKey))
			{
				return 0;
			}

			// The "collectionName" key must exist here, or the indexer throws.
			return DataManager.GetFavorites(navigatingParams["collectionName"]).Count(x => typeKey == null || x.GetValue<string>("Type") == typeKey);
		}

		private void OnTabIndicatorChanged(object sender, EventArgs args)
		{
			if(IndicatorChanged != null)
				IndicatorChanged(this, args);
		}

		private IList<TabItem> tabs = new List<TabItem>();
	}
}
