/*
 * Holds the app's navigation menu as one shared view model, built from a menu XML document read
 * from the event metadata. UpdateData loads the XML, and the MetadataMenuXml setter triggers a
 * rebuild when the text changes. GetGroupedItems then parses each section, entry and tab. While
 * parsing it hides entries by sign-in state, numbers the visible ones and sets the grid-mode,
 * events-tab and notes flags. The chosen entry is kept in selectedMenuItemId and saved under the
 * "LastOpenedMenuItem" setting, so the next launch can reopen it. NavigateFirstPage runs after a
 * rebuild and opens the welcome screen, the sign-in screen or the tab holder for the chosen entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.ApplicationObjects;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Experts;
using Nortaren.ViewModels.Notes;
using Nortaren.ViewModels.Program;

namespace Nortaren.ViewModels.Menu
{
	public class MenuListViewModel : GroupedListViewModel<MenuSectionListItemViewModel, MenuListItem, MenuListItemViewModel>
	{
        #region Constructor

        /// <summary>
        /// Built on first access and then reused. After ResetMainMenu clears the field, the next
        /// access constructs a new instance, which reloads the menu.
        /// </summary>
        public static MenuListViewModel Instance
        {
            get { return instance ?? (instance = new MenuListViewModel()); }
        }

        /// <summary>
        /// Reste main menu.
        /// </summary>
        public static void ResetMainMenu()
        {
            instance = null;
        }

        public MenuListViewModel()
        {
            // Subscribes to data updates and sign-in changes before the first load, so a later
            // conference update or login/logout rebuilds the menu.
            UpdateManager.UpdateConferenceFinished += HandleUpdateConferenceFinished;

            AuthenticationManager.Instance.LoginCompleted += HandleAuthenticationChanged;
            AuthenticationManager.Instance.LogoutCompleted += HandleAuthenticationChanged;
            
            UpdateData();
        }

        public bool IsEventsTabInMenu { get; private set; }

        public bool IsFavoriteEventsTabInMenu { get; private set; }

	    /// <summary>
	    /// Removes and re-adds both handlers, then rebuilds the menu and keeps the same entry
	    /// selected across the sign-in change.
	    /// </summary>
	    private void HandleAuthenticationChanged(AuthenticationManager.AuthenticationEventArg obj)
	    {
            AuthenticationManager.Instance.LoginCompleted -= HandleAuthenticationChanged;
            AuthenticationManager.Instance.LogoutCompleted -= HandleAuthenticationChanged;

            AuthenticationManager.Instance.LogoutCompleted += HandleAuthenticationChanged;
            AuthenticationManager.Instance.LoginCompleted += HandleAuthenticationChanged;

            // Update conference
            var selectedXmlId = GetSelectedMenuListItem().XmlId;
	        Update();
            RaisePropertyChanged(() => GropedItems);

            var newSelectedItem = GetMenuListItemByXmlId(selectedXmlId);
            // If the previous entry is now hidden, selection falls back to the startup id, or to 0
            // when there is none.
            SelectedMenuItemId = newSelectedItem == null ? (startupMenuId.HasValue ? startupMenuId.Value : 0) : newSelectedItem.Id;
	    }
        #endregion

        #region Properties

        public bool ShowMenuOnStart
        {
            // startupMenuId holds the saved last-opened entry, or the StartupItemIndex attribute
            // when the saved value is out of range. The menu is shown only when neither exists.
            get { return !startupMenuId.HasValue; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in grid mode.
        /// In this mode menu items are represented as rectangles with text and with one non-standard property
        /// they can have colored background
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is in grid mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsInGridMode
        {
            get { return isInGridMode; }
            set { this.RaiseAndSetIfChanged(ref isInGridMode, value); }
        }

		public bool HasNotes
		{
			get { return hasNotes; }
			set { this.RaiseAndSetIfChanged(ref hasNotes, value); }
		}


		/// <summary>
		/// Selected menu item id
		/// </summary>
		public int SelectedMenuItemId
		{
			// A null selection reads as 0, the first visible entry.
			get { return selectedMenuItemId ?? 0; }
			set
			{
				if (selectedMenuItemId != value)
				{
					selectedMenuItemId = value;
					// The new id is saved before the item flags are updated, so it survives a
					// restart even if GropedItems is not built yet.
					SettingManager.SetSetting("LastOpenedMenuItem", value);

					if (GropedItems != null)
					{
						// All flags are cleared first, so at most one entry is marked. If no
						// visible entry has this id, none is marked.
						GropedItems.SelectMany(x => x).ToList().ForEach(x => x.IsSelected = false);
						var selectedItem = GropedItems.SelectMany(x => x).FirstOrDefault(x => x.Id == value);
						if (selectedItem != null)
						{
							selectedItem.IsSelected = true;
						}
					}
					RaisePropertyChanged(() => SelectedMenuItemId);
				}
			}
		}

		/// <summary>
		/// Writes the backing field directly, so no change notification is raised and the items'
		/// IsSelected flags stay as they are.
		/// </summary>
		public void ResetSelectedMenuItemId()
		{
            SettingManager.SetSetting("LastOpenedMenuItem", null);
            selectedMenuItemId = null;
		}

        public MenuListItem GetSelectedMenuListItem()
        {
            if (GropedItems == null)
                return null;

            // Reads the IsSelected flag, not selectedMenuItemId, so it returns null when nothing
            // is marked.
            return (from section in GropedItems from item in section where item.IsSelected select item.Item).FirstOrDefault();
        }

		public MenuListItem GetMenuListItem(int index)
        {
            if (GropedItems == null)
                return null;
			// Matches on Id, the running number of visible entries across all sections, not on a
			// position within one section.
			return (from section in GropedItems from item in section where item.Item.Id == index select item.Item).FirstOrDefault();
		}

        public MenuListItem GetMenuListItemByXmlId(int xmlIndex)
        {
            if (GropedItems == null)
                return null;
			return (from section in GropedItems from item in section where item.Item.XmlId == xmlIndex select item.Item).FirstOrDefault();
        }

		public MenuSectionListItemViewModel GetSection(int index)
        {
            if (GropedItems == null)
                return null;

			// index is a position among the built sections, which is the same number assigned to
			// SectionId during parsing.
			return GropedItems[index].Key;
		}


		public string MetadataMenuXml
		{
			get
			{
				return metadataMenuXml;
			}
			set
			{
				// Unchanged XML does not rebuild, so repeated UpdateData calls with the same
				// stored text leave the menu untouched.
				if (metadataMenuXml != value)
				{
					metadataMenuXml = value;
					Update();
					RaisePropertyChanged(() => GropedItems);
				}
			}
		}
		#endregion

		#region Methods

		public void HandleUpdateConferenceFinished(object sender, UpdateFinishedEventArgs e)
		{
			UpdateData();
		}


        /// <summary>
        /// The items argument is not used; the groups come only from metadataMenuXml. Any parse
        /// error is swallowed, and the sections added before the error are still returned.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<IGrouping<MenuSectionListItemViewModel, MenuListItem>> GetGroupedItems(System.Collections.Generic.IEnumerable<MenuListItem> items)
        {
	        var result = new List<IGrouping<MenuSectionListItemViewModel, MenuListItem>>();
            try
            {
                if (metadataMenuXml != null)
                {
                    var document = XDocument.Parse(metadataMenuXml);
                    var menuElement = document.Descendants("menu").FirstOrDefault();

                    // The saved last-opened id is read before entries are parsed; the entries'
                    // IsSelected flags are computed from selectedMenuItemId, and marked again when
                    // the selection is chosen below.
                    startupMenuId = SettingManager.GetSetting<int?>("LastOpenedMenuItem");

                    var isTiledAttribute = menuElement.Attribute(XName.Get("isTiled"));
                    // Flags are reset before parsing because ParceMenuItem only ever sets them to
                    // true.
                    IsInGridMode = false;
                    HasNotes = false;

                    bool isTiled;
	                if (isTiledAttribute != null && bool.TryParse(isTiledAttribute.Value, out isTiled))
                    {
                        IsInGridMode = isTiled;
                    }

                    // The old values are kept so change notifications are raised only when the
                    // rebuilt menu actually differs. The auto-property setters raise nothing
                    // themselves.
                    var isEventsTabInMenu = IsEventsTabInMenu;
                    IsEventsTabInMenu = false;

                    var isFavouriteEventsTabInMenu = IsFavoriteEventsTabInMenu;
                    IsFavoriteEventsTabInMenu = false;

                    // Ids restart at 0 on every rebuild. After the loop, menuItemCounter equals
                    // the number of visible entries.
                    menuItemCounter = 0;
                    menuXmlItemCounter = 0;
                    XElement sections = document.Descendants("sections").FirstOrDefault();

                    if (sections != null)
                    {
		                var sectionId = 0;
                        foreach (var sectionElement in sections.Elements())
                        {
                            var section = ParceSection(sectionElement);
	                        if (section != null)
	                        {
		                        section.Key.SectionId = sectionId++;
		                        result.Add(section);
	                        }
                        }
                    }

                    // A saved id at or past the visible count is replaced by the StartupItemIndex
                    // attribute. Example: saved 5 with 4 visible entries gives the attribute
                    // value, or null if the attribute is absent.
                    if (startupMenuId.HasValue && startupMenuId >= menuItemCounter)
                    {
						startupMenuId = (int?)menuElement.Attribute("StartupItemIndex");
                    }

                    // Selection is chosen the same way when it is unset or out of range. It
                    // prefers the startup id and otherwise uses the attribute, which may be null.
                    if (!selectedMenuItemId.HasValue || selectedMenuItemId >= menuItemCounter)
                    {
                        selectedMenuItemId = startupMenuId.HasValue
                            ? startupMenuId.Value
                            : (int?)menuElement.Attribute("StartupItemIndex");
                        result.SelectMany(x => x).ToList().ForEach(x => x.IsSelected = x.Id == selectedMenuItemId);
                    }

                    if (IsEventsTabInMenu != isEventsTabInMenu)
                    {
                        RaisePropertyChanged(() => IsEventsTabInMenu);
                    }

                    if (IsFavoriteEventsTabInMenu != isFavouriteEventsTabInMenu)
                    {
                        RaisePropertyChanged(() => IsFavoriteEventsTabInMenu);
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        public void NavigateFirstPage(bool skipAuthentication = false, int? firstPageId = null)
        {
            RaisePropertyChanged(() => GropedItems);

            // The parameter name is used as it stands. bool.Parse throws on any value other than
            // "true" or "false", ignoring case.
            var isStartScreenEnabled = DataManager.GetItemsWhere("Parameter", "IsStartStreenEnabled", "Metadata").FirstOrDefault();
            string isStartScreenEnabledValue = isStartScreenEnabled != null
                ? isStartScreenEnabled.GetValue<string>("Value")
                : "false";
            bool isStartScreenEnabledBool = bool.Parse(isStartScreenEnabledValue);

            // An explicit page id wins: it is saved, skips the welcome screen and forces the
            // startup entry to be looked up again.
            if (firstPageId != null)
            {
                selectedMenuItemId = firstPageId;
                SettingManager.SetSetting("LastOpenedMenuItem", firstPageId.Value);
                isStartScreenEnabledBool = false;
            }

            if (isStartScreenEnabledBool)
            {
                ShowViewModel<StartScreenViewModel>(null, ClearBackstackPresentationBundle);
            }
            else
            {
                var authenticationManager = AuthenticationManager.Instance;
                // skipAuthentication lets a caller that has just finished signing in reach the
                // menu without showing the sign-in screen again.
                if (!skipAuthentication && authenticationManager.IsAuthenticationRequired)
                {
                    ShowViewModel<AuthenticationViewModel>(null, ClearBackstackPresentationBundle);
                }
                else
                {
                    if (startupMenuItem == null || firstPageId != null)
                    {
                        // Ids are 0-based over all visible entries. Example: 4 visible entries and
                        // a selected id of 7 gives a lookup of 0.
                        this.startupMenuItem = GetMenuListItem(SelectedMenuItemId > -1 && SelectedMenuItemId < GropedItems.Sum(x => x.Count) ? SelectedMenuItemId : 0);
                    }
                    // A menu with no visible entries has no page to open.
                    if (startupMenuItem == null)
                    {
                        return;
                    }
	                if (startupMenuItem.BarBannerId.HasValue)
	                {
		                AdvertisingManager.Instance.ShowBarBanner(startupMenuItem.BarBannerId.Value);
	                }
	                else
	                {
		                AdvertisingManager.Instance.HideBarBanner();
	                }
                    // The tab holder receives the entry's Id as text and clears the back stack, so
                    // Back does not return to the start or sign-in screen.
                    ShowViewModel(typeof(TabsHolderViewModel), new Dictionary<string, string> { { "menuItemId", startupMenuItem.Id.ToString() } }, ClearBackstackPresentationBundle);
                
                    // Goes through the setter so the choice is saved and the entry is marked
                    // selected.
                    SelectedMenuItemId = startupMenuItem.Id;
                }
            }
        }

        private Group<MenuSectionListItemViewModel, MenuListItem> ParceSection(XElement sectionElement)
        {
            var section = new Group<MenuSectionListItemViewModel, MenuListItem>();
            section.Key = ParceMenuSectionHeader(sectionElement);

            // The section's itemsBackgroundColor becomes every entry's background, or null when
            // the attribute is absent.
            var defaultItemsColor = sectionElement.Attribute("itemsBackgroundColor") != null
                ? sectionElement.Attribute("itemsBackgroundColor").Value
                : null;


            var menuItems = sectionElement.Descendants("menuItems").FirstOrDefault();

            if (menuItems != null)
            {
	            // Sign-in state is read once per section and applied to all its entries.
	            var isAuthenticated = AuthenticationManager.IsUserAuthenticated;
                foreach (var menuItemElement in menuItems.Elements())
                {
	                var menuItem = ParceMenuItem(menuItemElement, defaultItemsColor);
					// When signed out, entries with an expert-list tab are dropped unless the
					// tab's expertsGroups value is "SpeakersGroups". The decrement undoes
					// ParceMenuItem's increment so the next entry reuses this Id, while XmlId
					// keeps counting.
					if (!isAuthenticated && menuItem.Tabs.Any(x => x.ViewModelType != null && x.ViewModelType.IsSubclassOf(typeof(ExpertListPageViewModelBase)) && x.NavigatingParams.ContainsKey("expertsGroups") && x.NavigatingParams["expertsGroups"] != "SpeakersGroups"))
	                {
						menuItemCounter--;
						continue;
	                }
					// An entry with neither flag is always shown. One flag limits it to signed-in
					// or signed-out users. With both flags set, it is shown in either state.
					if (isAuthenticated && menuItem.AutorizeAccessOnly ||
						!isAuthenticated && menuItem.UnautorizeAccessOnly ||
						!menuItem.AutorizeAccessOnly && !menuItem.UnautorizeAccessOnly)
	                {
						section.Add(menuItem);
	                }
                    else
                    {
                        menuItemCounter--;
                    }
                }
            }

			// A missing or unparseable startTabIndex leaves 0, because int.TryParse writes 0 on
			// failure.
			int startTabIndex = 0;
			if (sectionElement.Attribute("startTabIndex") != null)
			{
				int.TryParse(sectionElement.Attribute("startTabIndex").Value, out startTabIndex);
			}
			section.Key.StartTabIndex = startTabIndex;

			// Section tabs come from the first tabItems element anywhere below the section, and
			// are parsed like entry tabs.
			var tabItems = sectionElement.Descendants("tabItems").FirstOrDefault();
			if (tabItems != null)
			{
				foreach (var tabItemElement in tabItems.Elements())
				{
					section.Key.Tabs.Add(ParseTab(tabItemElement));
				}
			}
	            

            return section;
        }

        private MenuSectionListItemViewModel ParceMenuSectionHeader(XElement sectionElement)
        {
            var result = new MenuSectionListItemViewModel
                        {
                            Title = sectionElement.Attribute("title") != null ? sectionElement.Attribute("title").Value : string.Empty,
                            SubTitle = sectionElement.Attribute("subtitle") != null ? sectionElement.Attribute("subtitle").Value : string.Empty,
                            LogoUrl = sectionElement.Attribute("logo") != null ? sectionElement.Attribute("logo").Value : null,
                            IconUrl = sectionElement.Attribute("icon") != null ? sectionElement.Attribute("icon").Value : null,
                            Visibility = sectionElement.Attribute("showHeader") != null ? Boolean.Parse(sectionElement.Attribute("showHeader").Value) : true
                        };

            return result;
        }

        /// <summary>
        /// Assigns the next Id and XmlId, parses the entry's attributes and tabs, and updates the
        /// menu-wide flags. long.Parse and bool.Parse throw on malformed attributes.
        /// </summary>
        private MenuListItem ParceMenuItem(XElement menuItemElement, string color)
        {
			int startTabIndex = 0;
			if (menuItemElement.Attribute("startTabIndex") != null)
			{
				int.TryParse(menuItemElement.Attribute("startTabIndex").Value, out startTabIndex);
			}

            var menuItem = new MenuListItem
            {
                Title = menuItemElement.Attribute("title") != null ? menuItemElement.Attribute("title").Value : "",
                IconUrl = menuItemElement.Attribute("icon") != null ? menuItemElement.Attribute("icon").Value : "",
                Id = menuItemCounter,
                XmlId = menuXmlItemCounter,
				StartTabIndex = startTabIndex,
	            PageBannerId = menuItemElement.Attribute("pageBannerId") != null ? long.Parse(menuItemElement.Attribute("pageBannerId").Value) : default(long?),
	            BarBannerId = menuItemElement.Attribute("barBannerId") != null ? long.Parse(menuItemElement.Attribute("barBannerId").Value) : default(long?),
                IsSelected = menuItemCounter == selectedMenuItemId,
                BackgroundColor = color,
				AutorizeAccessOnly = menuItemElement.Attribute("autorizeAccessOnly") != null ? bool.Parse(menuItemElement.Attribute("autorizeAccessOnly").Value) : false,
				UnautorizeAccessOnly = menuItemElement.Attribute("unAutorizeAccessOnly") != null ? bool.Parse(menuItemElement.Attribute("unAutorizeAccessOnly").Value) : false,
            };

            // Every child element is treated as a tab, whatever its name.
            foreach (var tabsElement in menuItemElement.Elements())
            {
                var tab = ParseTab(tabsElement);

                menuItem.AddTab(tab);

                var isEventsListTab = tab.ViewModelType == typeof(EventsListPageViewModel);
                // The |= keeps the flag true once any entry in the whole menu has an events list
                // tab.
                IsEventsTabInMenu |= (isEventsListTab);
                if (isEventsListTab)
                {
                    string isFavoritesViewString;
                    bool isFavoritView;
                    if (tab.NavigatingParams.TryGetValue("isFavoritesView", out isFavoritesViewString) &&
                        bool.TryParse(isFavoritesViewString, out isFavoritView))
                    {
                        if (isFavoritView)
                        {
                            IsFavoriteEventsTabInMenu = true;
                        }
                    }
                }
                else if (tab.ViewModelType == typeof (NotesListViewModel))
                {
                    HasNotes = true;
                }
            }

            // Records the entry matching the current selection, so NavigateFirstPage can open it
            // without searching again.
            if (selectedMenuItemId == menuItemCounter)
            {
                startupMenuItem = menuItem;
            }

            menuItemCounter++;
            menuXmlItemCounter++;
            return menuItem;
        }

        /// <summary>
        /// viewModelTitle holds a type name resolved with Type.GetType, which returns null when the
        /// type is not found.
        /// </summary>
        private TabItem ParseTab(XElement tab)
        {
            var result = new TabItem
                            {
                                Title =
                                    tab.Attribute("title") != null ? tab.Attribute("title").Value : "",
                                ViewModelType =
                                    tab.Attribute("viewModelTitle") != null
                                        ? Type.GetType(tab.Attribute("viewModelTitle").Value)
                                        : null,
                                NavigatingParams = new Dictionary<string, string>()
                            };

            var navigatingParamsElement = tab.Descendants("navigationParams").FirstOrDefault();
            if (navigatingParamsElement != null)
            {
                foreach (var navigatingParamElement in navigatingParamsElement.Elements())
                {
                    // Parameters missing key or value are skipped. A repeated key makes
                    // Dictionary.Add throw, which ends the whole parse in GetGroupedItems.
                    if (navigatingParamElement != null && navigatingParamElement.Attribute("key") != null && navigatingParamElement.Attribute("value") != null)
                    {
                        result.NavigatingParams.Add(navigatingParamElement.Attribute("key").Value, navigatingParamElement.Attribute("value").Value);
                    }
                }
            }

            return result;
        }

        public override void UpdateData()
        {
            base.UpdateData();

            // The V3 menu parameter is preferred, and V2 is used only when V3 is absent. If
            // neither exists, the current XML and menu are kept.
            var menuXmlMetadata = DataManager.GetItemsWhere("Parameter", "MenuXmlV3", "Metadata").FirstOrDefault();
            if (menuXmlMetadata == null)
            {
                menuXmlMetadata = DataManager.GetItemsWhere("Parameter", "MenuXmlV2", "Metadata").FirstOrDefault();
            }
            if (menuXmlMetadata != null)
            {
                MetadataMenuXml = menuXmlMetadata.Fields["Value"].Value.ToString();
            }
        }

        #endregion

        #region private fields

        /// <summary>
        /// Next Id to assign; after parsing it equals the number of visible entries.
        /// </summary>
        private int menuItemCounter;
        /// <summary>
        /// Counts every parsed entry, including hidden ones, giving XmlId values that stay the same
        /// across sign-in changes.
        /// </summary>
        private int menuXmlItemCounter;
        /// <summary>
        /// Null means no selection yet; the SelectedMenuItemId getter reads it as 0.
        /// </summary>
        private int? selectedMenuItemId;

        private string metadataMenuXml;

        private int? startupMenuId;
        private bool isInGridMode;
		private bool hasNotes;

		/// <summary>
		/// Set during parsing when an entry's Id matches the selection. NavigateFirstPage looks it
		/// up again when it is null or a page id is given.
		/// </summary>
		private MenuListItem startupMenuItem;

        private static MenuListViewModel instance;
		#endregion
	}
}
