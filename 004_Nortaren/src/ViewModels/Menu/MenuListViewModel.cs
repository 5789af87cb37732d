/*
 * Builds the side menu as grouped sections parsed from a metadata XML document and tracks the
 * selected entry. A lazily created shared instance reloads the XML on construction and after each
 * conference update. A changed document triggers Update, which regroups the items through
 * GetGroupedItems and appends a settings entry. ResetMainMenu drops the shared instance so the
 * next access builds a fresh menu.
 */
namespace Nortaren.ViewModels.Menu
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Linq;

	using Cirrious.MvvmCross.Interfaces.ViewModels;

	using Nortaren.Mobile.Core.BL.Contracts;
	using Nortaren.Mobile.Core.BL.Managers;
	using Nortaren.Mobile.Core.DAL;
	using Nortaren.Mobile.Core.Helper;
	using Nortaren.ViewModels.BasedViewModels;

	public class MenuListViewModel : GroupedListViewModel<MenuSectionListItemViewModel, MenuListItem, MenuListItemViewModel>
	{
		/// <summary>
		/// Reset to zero at each parse and incremented once per item in document order, then once
		/// more for the settings entry.
		/// </summary>
		private int menuItemCounter;

		/// <summary>
		/// Set during parsing to the item whose Id equals StartupMenuId; NavigateFirstPage depends
		/// on it.
		/// </summary>
		private MenuListItem startupMenuItem;

		public static MenuListViewModel Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new MenuListViewModel();
				} 

				return instance;
			}
		}

		private static MenuListViewModel instance { get; set; }

		private string metadataMenuXml;

		/// <summary>
		/// -1 means no selection yet; the first parse replaces it with StartupMenuId.
		/// </summary>
		private int selectedMeniItemId = -1;

	    /// <summary>
	    /// Resets main menu for state changing
	    /// </summary>
	    public static void ResetMainMenu()
	    {
	        // A new delegate still unsubscribes the old one, because delegate equality compares
	        // target and method.
	        if (instance != null)
	        {
	            UpdateManager.UpdateConferenceFinished -=
	                new EventHandler<UpdateConferenceFinishedEventArgs>(instance.HandleUpdateConferenceFinished);
	        }

	        instance = null;
	    }

		public MenuListViewModel()
		{
			UpdateManager.UpdateConferenceFinished +=
				new EventHandler<UpdateConferenceFinishedEventArgs>(this.HandleUpdateConferenceFinished);

			this.UpdateData();
		}

		public int StartupMenuId { get; private set; }

		public int SelectedMeniItemId
		{
			get
			{
				return this.selectedMeniItemId;
			}

			set
			{
				this.selectedMeniItemId = value;

				// Only the item with the matching Id is marked selected and all others are
				// cleared. Before any groups exist, only the stored value changes.
				if (this.GropedItems != null) 
				{
					foreach (GroupedListGroupeViewModel<MenuSectionListItemViewModel, MenuListItem, MenuListItemViewModel> listGroup in this.GropedItems)
					{
						foreach (MenuListItemViewModel listItem in listGroup)
						{
							if (listItem.Item.Id == value)
							{
								listItem.IsSelected = true;
							}
							else
							{
								listItem.IsSelected = false;
							}
						}
					}
				}
			}
		}

		public string MetadataMenuXml
		{
			get
			{
				return this.metadataMenuXml;
			}

			set
			{
				// Only a changed document triggers Update, so rereading the same XML does not
				// rebuild the groups.
				if (this.metadataMenuXml != value)
				{
					this.metadataMenuXml = value;
					this.Update();
				}
			}
		}

		public void HandleUpdateConferenceFinished(object sender, UpdateFinishedEventArgs e)
		{
			this.UpdateData();
		}

		public override IEnumerable<IGrouping<MenuSectionListItemViewModel, MenuListItem>> GetGroupedItems(IEnumerable<MenuListItem> items)
		{
			var groups = new List<IGrouping<MenuSectionListItemViewModel, MenuListItem>>();

			try
			{
				if (this.metadataMenuXml != null)
				{
					XDocument sectionsDoc = XDocument.Parse(this.metadataMenuXml);
					XElement menu = sectionsDoc.Descendants("menu").FirstOrDefault();

					// StartupItemIndex defaults to 0 when absent. A missing menu element throws
					// here, and the catch below then returns an empty list.
					this.StartupMenuId = menu.Attribute("StartupItemIndex") != null ? int.Parse(menu.Attribute("StartupItemIndex").Value) : 0;

					this.menuItemCounter = 0;

					var sections = sectionsDoc.Descendants("sections").FirstOrDefault();
					if (sections != null)
					{
						foreach (var section in sections.Elements())
						{
							var currentSection = this.ParceSection(section);
							if (currentSection != null) 
							{
								groups.Add(currentSection);
							} 
						}
					}

					if (this.selectedMeniItemId == -1)
					{
						this.selectedMeniItemId = this.StartupMenuId;
					}
				}

				// The settings entry goes into the last section and takes the next Id. With
				// sections of 2 and 3 items, the Ids run 0 to 4 and settings gets 5. With no
				// sections, Last throws and the empty catch returns the empty list.
				Group<MenuSectionListItemViewModel, MenuListItem> lastGroup = groups.Last() as Group<MenuSectionListItemViewModel, MenuListItem>;
				MenuListItem settingsListItem = new MenuListItem
					{
						IconUrl =
							"http://icons.example/SharedDocuments/MenuIcons/settings.png",
						NavigationViewModelString =
							"Nortaren.ViewModels.SettingsPageViewModel",
						Title =
							LocalizationStrings.SettingsPageViewModelStaticTitle,
						NavigationParams = new Dictionary<string, string>(),
						Id =
							this.menuItemCounter++,
						IsSelected =
							false
					};

				lastGroup.Add(settingsListItem);
			}
			catch 
			{
			} 

			return groups;
		}

		public void NavigateFirstPage()
		{
			MenuListItemViewModel.ClearTop();
			
			// Requires an earlier parse that found the startup item; otherwise startupMenuItem is
			// null and this throws.
			MenuListViewModel.Instance.SelectedMeniItemId = this.startupMenuItem.Id;
			this.RequestNavigate(this.startupMenuItem.NavigationViewModelType, this.startupMenuItem.NavigationParams, true, new MvxRequestedBy());
		}

		private IGrouping<MenuSectionListItemViewModel, MenuListItem> ParceSection(XElement sectionElement)
		{
			var group = new Group<MenuSectionListItemViewModel, MenuListItem>();

			group.Key = this.ParceMenuSectionHeader(sectionElement);

			var menuItems = sectionElement.Descendants("menuItems").FirstOrDefault();

			// A section without a menuItems element yields null and GetGroupedItems skips it.
			if (menuItems != null)
			{
				foreach (var item in menuItems.Elements())
				{
					group.Add(this.ParceMenuItem(item));
				}

				return group;
			}

			return null;
		}

		/// <summary>
		/// Sections need title, subtitle and icon attributes. A missing one throws and ends the
		/// parse in the catch of GetGroupedItems, keeping only the earlier sections.
		/// </summary>
		private MenuSectionListItemViewModel ParceMenuSectionHeader(XElement sectionElement)
		{
			return new MenuSectionListItemViewModel 
			{
				Title = sectionElement.Attribute("title").Value,
				SubTitle = sectionElement.Attribute("subtitle").Value,
				IconUrl = sectionElement.Attribute("icon").Value,
			};
		}

		private MenuListItem ParceMenuItem(XElement menuItemElement)
		{
			var menuItem = new MenuListItem
			{
				Title = menuItemElement.Attribute("title") != null ? menuItemElement.Attribute("title").Value: string.Empty,
				IconUrl = menuItemElement.Attribute("icon") != null ? menuItemElement.Attribute("icon").Value : string.Empty,
				NavigationViewModelString = menuItemElement.Attribute("viewModelTitle") != null ? menuItemElement.Attribute("viewModelTitle").Value : string.Empty,
				Id = this.menuItemCounter,
			};

            // Comparing the Id against the current selection keeps the highlighted entry across a
            // rebuild.
            if (this.menuItemCounter == SelectedMeniItemId)
            {
                menuItem.IsSelected = true;
            }
            else
            {
                menuItem.IsSelected = false;
            }

			try
			{
				menuItem.NavigationParams = new Dictionary<string, string>();
				// Without a navigationParams element the loop throws, and the empty catch leaves
				// an empty dictionary. A malformed pair stops the loop at that pair but keeps the
				// pairs before it.
				var navigationParams = menuItemElement.Descendants("navigationParams").FirstOrDefault();
				foreach (var navPair in navigationParams.Elements())
				{
					menuItem.NavigationParams.Add(navPair.Attribute("key").Value, navPair.Attribute("value").Value);
				}
			}
			catch
			{
			}

			if (this.StartupMenuId == this.menuItemCounter)
			{
				this.startupMenuItem = menuItem;
			}

			this.menuItemCounter++;

			return menuItem;
		}

		public override void UpdateData()
		{
			base.UpdateData();

			var menuXml = DataManager.GetItemsWhere(
				"Parameter",
				"MenuXml",
				"Metadata");

			if (menuXml != null && menuXml.Count() > 0)
			{
				// Only the first matching record is used.
				this.MetadataMenuXml = ((object)menuXml.First().Fields["Value"].Value).ToString();
			}

			this.RaisePropertyChanged("GropedItems");
		}
	}
}
