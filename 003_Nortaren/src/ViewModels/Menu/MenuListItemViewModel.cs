/*
 * Wraps a MenuListItem for the menu list and keeps its tab counts in step with the
 * IIndicatorManager resolved from the Mvx container. Two handlers pick a tab and assign its count,
 * then raise PropertyChanged for Item and for the item's IndicatorValue so bindings re-read the
 * total. Tapping records the selection on MenuListViewModel.Instance, shows or hides the bar
 * banner, and navigates to TabsHolderViewModel with a cleared back stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ApplicationObjects;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Chat.ViewModels.History;
using Nortaren.ViewModels.Appointments;
using Nortaren.ViewModels.ApplicationObjects;

namespace Nortaren.ViewModels.Menu
{
	public class MenuListItemViewModel : ListItemViewModel<MenuListItem>, ISelectable
	{
		public MenuListItemViewModel()
		{
			var indicatorManager = Mvx.Resolve<IIndicatorManager>();

			indicatorManager.IndicatorStateChanged += IndicatorChanged;
			indicatorManager.IndicatorStateDictChanged += IndicatorDictChanged;
		}

		public int Id
		{
			get
			{
				return Item.Id;
			}

			set
			{
				Item.Id = value;

				// Both the wrapper's Item and the item's own Id are announced, so bindings on
				// either object refresh.
				RaisePropertyChanged(() => Item);
				Item.RaisePropertyChanged("Id");
			}
		}

		public bool IsSelected
		{
			get
			{
				return Item.IsSelected;
			}

			set
			{
				Item.IsSelected = value;

				RaisePropertyChanged(() => Item);
			}
		}

		#region ViewModel members
		public override string Title
		{
			get
			{
				return Item.Title;
			}
		}
		#endregion

		protected override void TapAction()
		{
			MenuListViewModel.Instance.SelectedMenuItemId = Item.Id;
			
			if(Item.BarBannerId.HasValue)
				AdvertisingManager.Instance.ShowBarBanner(Item.BarBannerId.Value);
			else
				AdvertisingManager.Instance.HideBarBanner();

			// The id travels as a string parameter, so Id 7 becomes menuItemId "7".
			ShowViewModel<TabsHolderViewModel>(new Dictionary<string, string> { { "menuItemId", Item.Id.ToString() } }, BaseViewModel.ClearBackstackPresentationBundle, new MvxRequestedBy());
		}

		protected override void OnItemChanged()
		{
			base.OnItemChanged();

			// Recomputes counts from stored favorites for the newly assigned item.
			Item.UpdateIndicatorValue();
		}

		private void IndicatorDictChanged(object sender, IndicatorStateDictChangedEventArgs e)
		{
			// Only the first tab that matches is updated. It must be a favorites view of the
			// event's collection, with a typeKey that is "KF_ALL" or a key of the dictionary.
			var tabItem = Item.Tabs.FirstOrDefault(x => x.NavigatingParams.ContainsKey("collectionName") &&
			                                            x.NavigatingParams["collectionName"] == e.InternalCollectionName &&
			                                            x.NavigatingParams.ContainsKey("isFavoritesView") &&
			                                            bool.TrueString.Equals(x.NavigatingParams["isFavoritesView"], StringComparison.InvariantCultureIgnoreCase) && 
			                                            x.NavigatingParams.ContainsKey("typeKey") &&
														(x.NavigatingParams["typeKey"] == "KF_ALL" || e.IndicatorDict.ContainsKey(x.NavigatingParams["typeKey"])));

			if(tabItem == null)
				return;

			// With the dictionary {A:2, B:3}, a "KF_ALL" tab gets 5 and an "A" tab gets 2. A real
			// change is relayed through the item's IndicatorChanged.
			tabItem.IndicatorValue = tabItem.NavigatingParams["typeKey"] == "KF_ALL" ? e.IndicatorDict.Sum(o => o.Value) : e.IndicatorDict[tabItem.NavigatingParams["typeKey"]];

			RaisePropertyChanged(() => Item);
			Item.RaisePropertyChanged("IndicatorValue");
		}

		private void IndicatorChanged(object sender, IndicatorStateChangedEventArgs e)
		{
			TabItem tabItem = null;

			// Messages and Appointments tabs are found by view model type. Any other collection
			// uses its favorites-view tab, whatever its typeKey.
			if(e.InternalCollectionName == "Messages")
			{
				tabItem = Item.Tabs.FirstOrDefault(x => x.ViewModelType == typeof(ConversationHistoryViewModel));
			}
			else if(e.InternalCollectionName == "Appointments")
			{
				tabItem = Item.Tabs.FirstOrDefault(x => x.ViewModelType == typeof(AppointmentsListPageViewModel));
			}
			else
			{
				tabItem = Item.Tabs.FirstOrDefault(x => x.NavigatingParams.ContainsKey("collectionName") &&
				                                        x.NavigatingParams["collectionName"] == e.InternalCollectionName &&
				                                        x.NavigatingParams.ContainsKey("isFavoritesView") &&
				                                        bool.TrueString.Equals(x.NavigatingParams["isFavoritesView"], StringComparison.InvariantCultureIgnoreCase));
			}

			if(tabItem != null)
				tabItem.IndicatorValue = e.IndicatorValue;

			// These notifications are raised even when no tab matched.
			RaisePropertyChanged(() => Item);
			Item.RaisePropertyChanged("IndicatorValue");
		}
	}
}
