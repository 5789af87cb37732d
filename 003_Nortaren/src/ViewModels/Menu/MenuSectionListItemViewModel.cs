/*
 * Holds one menu section row and decides where a tap leads. A section whose only tab is the start
 * screen opens that screen directly and clears the back stack. Any other section opens the tab
 * holder with the section id. The tap command can run only while the section has at least one tab.
 */
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ViewModels.Menu
{
	public class MenuSectionListItemViewModel : BaseViewModel
	{
		#region Constructor

		public MenuSectionListItemViewModel()
		{
			Tabs = new List<TabItem>();
			TapCommand = new MvxCommand(() =>
			{
				// A lone start-screen tab is shown directly with ClearBackstackPresentationBundle,
				// so it replaces the navigation history rather than sitting on top of it.
				if (Tabs.Count == 1 && Tabs.First().ViewModelType == typeof(StartScreenViewModel))
				{
					var tabItem = Tabs.First();
					ShowViewModel(tabItem.ViewModelType, tabItem.NavigatingParams,  ClearBackstackPresentationBundle);
				}
				else
					ShowViewModel<TabsHolderViewModel>(new Dictionary<string, string> { { "menuItemId", "-1" }, { "sectionId", SectionId.ToString() } });
			}, () => Tabs.Count > 0);
		}

		#endregion

		#region Properties

		public int SectionId { get; set; }
		public string Title { get; set; }
		public string SubTitle { get; set; }
		public string IconMetadataTitle { get; set; }
		public string IconUrl { get; set; }
		public string LogoUrl { get; set; }
		public MvxCommand TapCommand { get; set; }
		public List<TabItem> Tabs { get; set; }
		public int StartTabIndex { get; set; }
		public bool Visibility { get; set; }

		#endregion
	}
}
