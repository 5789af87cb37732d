/*
 * Backs the start screen: the title, subtitle, logo and background URLs are looked up on each read
 * from "Metadata" items selected by their Parameter name, and the tiles are built from the
 * "MenuXmlV2" metadata XML. UpdateData loads that XML into MetadataMenuXml, whose setter rebuilds
 * the tiles only when the text changed, then raises change notifications for every displayed
 * property. Menu entries get sequential indexes that are passed to MenuListViewModel as menu item
 * ids, either from a tile's Id or from the stored conference-list index.
 */
using System;
using Nortaren.ViewModels.BasedViewModels;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using System.Xml.Linq;
using System.Linq;
using System.Collections.ObjectModel;
using Nortaren.Mobile.Core.BL;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using System.Windows;
using Nortaren.Localization;
using Nortaren.ViewModels.Conferences;
using Cirrious.CrossCore;
using Nortaren.Helpers;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using Cirrious.CrossCore.Platform;

namespace Nortaren.ViewModels.Menu
{
	public class StartScreenViewModel : BasePageViewModel
	{
		string metadataMenuXml;


        /// <summary>
        /// Index of the menu entry holding the conference list, or null when the last rebuild found
        /// none; AllConferenceClick navigates to it.
        /// </summary>
        private int? allConferenceId = null;
			
		public StartScreenViewModel ()
		{
			ItemsViewModel = new BaseListViewModel<MenuListItem, StartScreenMenuListItemViewModel> ();
			var test = MenuListViewModel.Instance;
		}

		public BaseListViewModel<MenuListItem, StartScreenMenuListItemViewModel> ItemsViewModel {
			get;
			private set;
		}

		protected void Init ()
		{

		}

		public string Logo {
			get {
                // Prefers StartScreenLogoUrl, falls back to LogoUrl, and returns null when neither
                // item exists.
                var logoMetadataString = DataManager.GetItemsWhere("Parameter", "StartScreenLogoUrl", "Metadata").FirstOrDefault ();
                if (logoMetadataString == null)
                {
                    logoMetadataString = DataManager.GetItemsWhere ("Parameter", "LogoUrl", "Metadata").FirstOrDefault ();
                    if (logoMetadataString == null)
                        return null;
                }


                return logoMetadataString.GetValue<string> ("Value");
			}
		}

		public override string Title {
			get {
				var titleMetadataString = DataManager.GetItemsWhere ("Parameter", "Title", "Metadata").FirstOrDefault ();
				if (titleMetadataString == null) {
					return null;
				}

				return titleMetadataString.GetValue<string> ("Value");
			}
		}

		public string Subtitle {
			get {
                var subtitleMetadataString = DataManager.GetItemsWhere ("Parameter", "Subtitle", "Metadata").FirstOrDefault ();
                if (subtitleMetadataString == null)
                {
                    return null;
                }

                return subtitleMetadataString.GetValue<string> ("Value");
            }
		}

        public string PhoneBackgroundUrl
        {
			get {
                var BackgroundMetadataString = DataManager.GetItemsWhere ("Parameter", "StartScreenPhoneBackgroundUrl", "Metadata").FirstOrDefault ();
                if (BackgroundMetadataString == null)
                    return null;
                
                string url = BackgroundMetadataString.GetValue<string> ("Value");
                return url;
            }
        }

        public string TabletBackgroundUrl
        {
			get
			{
				var BackgroundMetadataString = DataManager.GetItemsWhere ("Parameter", "StartScreenTabletBackgroundUrl", "Metadata").FirstOrDefault ();
                if (BackgroundMetadataString == null)
					return null;

				return BackgroundMetadataString.GetValue<string> ("Value");
			}
		}

		public string MetadataMenuXml {
			get {
				return metadataMenuXml;
			}
			set {
				// Skipping identical text avoids rebuilding the tiles on every UpdateData call.
				if (metadataMenuXml != value) {
					metadataMenuXml = value;
					Update ();
					RaisePropertyChanged (() => ItemsViewModel);
				}
			}
		}

        void Update ()
		{
			try {
				// A null XML keeps the current tiles, but the notifications below are still
				// raised.
				if (metadataMenuXml != null) {
					var items = new ObservableCollection<StartScreenMenuListItemViewModel>();
					var xml = XDocument.Parse (metadataMenuXml);

					// Starts at -1 so the first entry that passes the filter gets index 0.
					int menuIndex = -1;

                    // Reset before parsing so that XML without a conference entry hides the
                    // button.
                    allConferenceId = null;
                    AllConferenceTitle = null;

					foreach(var menuItem in xml.Descendants("menuItem")){
						// A missing attribute means false; a value that is not a boolean throws
						// and is caught below, which abandons the whole rebuild.
						var autorizeAccessOnly = menuItem.Attribute("autorizeAccessOnly") != null ? bool.Parse(menuItem.Attribute("autorizeAccessOnly").Value) : false;
						var unAutorizeAccessOnly = menuItem.Attribute("unAutorizeAccessOnly") != null ? bool.Parse(menuItem.Attribute("unAutorizeAccessOnly").Value) : false;

						// As in the menu, signed-out users get no entry with an expert list other than speakers, so a tile's id is its menu entry's.
						if ((!autorizeAccessOnly || AuthenticationManager.IsUserAuthenticated) &&
							(!unAutorizeAccessOnly || !AuthenticationManager.IsUserAuthenticated) &&
							(AuthenticationManager.IsUserAuthenticated || !menuItem.Descendants("tabItem").Any(t => typeof(Nortaren.ViewModels.Experts.ExpertListPageViewModelBase).IsAssignableFrom(Type.GetType(t.Attribute("viewModelTitle").Value) ?? typeof(object))
								&& t.Descendants("navigationParams").Elements().Any(p => (string)p.Attribute("key") == "expertsGroups" && (string)p.Attribute("value") != "SpeakersGroups")))){
							// Reaching here means the entry is visible: its sign-in flags match
							// the current state, and a signed-out user sees no tab whose view
							// model derives from ExpertListPageViewModelBase with an expertsGroups
							// value other than SpeakersGroups (an unresolvable type counts as
							// object, which never matches).
							menuIndex ++;


                            // The conference-list entry becomes the separate button instead of a
                            // tile but still consumes an index: with visible entries A,
                            // Conferences, B, tile A gets Id 0, allConferenceId is 1 and tile B
                            // gets Id 2. If several entries match, the last one wins.
                            if (menuItem.Descendants("tabItem").Any(o => o.Attribute("viewModelTitle").Value == typeof(ConferenceListViewModel).FullName))
                            {
                                // A missing title gives an empty string, which is non-null and so
                                // still shows the button.
                                AllConferenceTitle = menuItem.Attribute("title") != null ? menuItem.Attribute("title").Value : "";
                                allConferenceId = menuIndex;
                            }
                            else
                            {
                                var item = new StartScreenMenuListItemViewModel(new MenuListItem() { 
							        Title = menuItem.Attribute("title") != null ? menuItem.Attribute("title").Value : "",
							        IconUrl = menuItem.Attribute("icon") != null ? menuItem.Attribute("icon").Value : "",
							        Id = menuIndex
						        });

						       
						        // Selects the menu entry first, then opens its first page with the
						        // same id.
						        item.Action = (sender) => {
							        MenuListViewModel.Instance.SelectedMenuItemId = sender.Id;
							        MenuListViewModel.Instance.NavigateFirstPage (false, sender.Id);
						        };

								items.Add(item);
                            }
						}
					}

					// Tiles are replaced only after the loop finishes, so a parse failure leaves
					// the previous tiles, although the conference fields have already been reset.
					ItemsViewModel.Items = items;
				}

                RaisePropertyChanged(() => AllConferenceTitle);
                RaisePropertyChanged(() => IsAllConferenceButtonVisible);

			} catch (Exception) {
			}
		}
        public string AllConferenceTitle { get; set; }

        public bool IsAllConferenceButtonVisible
        {
            get
            {
                // Any non-null title, including an empty one, shows the button.
                return AllConferenceTitle != null;
            }
        }

        public class StartScreenMenuListItemViewModel : MenuListItemViewModel {
			public StartScreenMenuListItemViewModel(){ }
			public StartScreenMenuListItemViewModel(MenuListItem item) {
				Item = item;
			}
			public Action<StartScreenMenuListItemViewModel> Action { get; set; }

			protected override void TapAction ()
			{
				// Update assigns Action on every tile it creates, so a tap forwards the tile to
				// the navigation lambda.
				this.Action.Invoke (this);
			}
		}

        public ICommand AllConferenceClick
        {
            // Does nothing when the last rebuild found no conference entry.
            get { return new MvxCommand(() =>
                    {
                        if (allConferenceId.HasValue)
                        {
                            MenuListViewModel.Instance.SelectedMenuItemId = allConferenceId.Value;
                            MenuListViewModel.Instance.NavigateFirstPage(false, allConferenceId.Value);
                        }
                    }); }
        }


        public override void UpdateData()
        {
            base.UpdateData();

            // Without a "MenuXmlV2" item, the previous XML and tiles stay in place.
            var metadataMenuString = DataManager.GetItemsWhere ("Parameter", "MenuXmlV2", "Metadata").FirstOrDefault ();
            if (metadataMenuString != null) {
                MetadataMenuXml = metadataMenuString.Fields ["Value"].Value.ToString ();
            }

            // The metadata-backed getters query on every read, so raising these makes bindings
            // pick up changed metadata.
            RaisePropertyChanged(() => Title);
            RaisePropertyChanged(() => Subtitle);
            RaisePropertyChanged(() => Logo);
            RaisePropertyChanged(() => PhoneBackgroundUrl);
            RaisePropertyChanged(() => TabletBackgroundUrl);
            RaisePropertyChanged(() => AllConferenceTitle);
            RaisePropertyChanged(() => IsAllConferenceButtonVisible);
        }
	}
}
