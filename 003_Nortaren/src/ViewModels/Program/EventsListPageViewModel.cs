/*
 * Backs the program page, which lists either all top-level events of a collection or only the
 * favorites. Init picks the mode, creates the grouped collection and subscribes to its DataChanged
 * event. When the base list refreshes, OnItemsUpdated hands the loaded items to that collection,
 * and its change notices re-raise the collection and empty-state properties. Title and empty text
 * switch on the favorites mode, and the logo properties read metadata items and build image URLs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Droid.Views;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Program.EventProfile;
using Nortaren.Mobile.Core.BL.Managers;
using System.Windows.Input;
using Nortaren.ViewModels.Helpers;
using System.Web;

namespace Nortaren.ViewModels.Program
{
    public class EventsListPageViewModel : BaseListPageViewModel
    {
        public const int BageEasterEggTapsNeed = 5;

        public static string StaticTitle
        {
            get { return Localization.LocalizationStrings.Instance.EventsListPageViewModelStaticTitle; }
        }

        public string EmptyText
        {
            get { return ShowFavorites ? LocalizationStrings.FavoriteEmpty : LocalizationStrings.ProgramEmpty; }
        }

        public override bool IsEmptyVisible
        {
            get
            {
                // Shows the empty state when the base reports it, when any level of the grouped
                // data is missing, or when there are no groups.
                return base.IsEmptyVisible
                || EventsGroupedCollection == null
                || EventsGroupedCollection.GroupedEvents == null
                || EventsGroupedCollection.GroupedEvents.GropedItems == null
                || EventsGroupedCollection.GroupedEvents.GropedItems.Count == 0;
            }
        }

        public override string Title
        {
            get
            {
                if (ShowFavorites)
                    return LocalizationStrings.EventsListPageViewModelFavoritesTitle;
                else
                    return LocalizationStrings.EventsListPageViewModelTitle;
            }
        }

        public int BadgeClicksCount { get; set; }

        public ICommand BadgeClick
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Taps only count while the count is below 4. The fifth tap from zero, with
                    // the count already at 4, shows the build time and resets, which matches
                    // BageEasterEggTapsNeed.
                    if (BadgeClicksCount < 4)
                        BadgeClicksCount++;
                    else
                    {
                        ShowPrompt(String.Format("Build time: {0}", BuildTimeHelper.BuildTime), null);
                        BadgeClicksCount = 0;
                    }
                });
            }
        }

        public string ConferenceLogo
        {
            get
            {
                // First throws if no LogoUrl parameter exists in the metadata. The stored value is
                // returned as text.
                var result = DataManager.GetItemsWhere("Parameter", "LogoUrl", "Metadata").First();
                return result.Fields["Value"].Value.ToString();
            }
        }

        public string ConferenceLogoBackground
        {
            get
            {
                var result = DataManager.GetItemsWhere("Parameter", "LogoBackgroundUrl", "Metadata").First();
                var backgroundUrl = Convert.ToString(result.Fields["Value"].Value);

                // An empty or missing background URL yields null instead of a resizer request.
                if (string.IsNullOrEmpty(backgroundUrl))
                    return null;

                const string imageResizerRequestFormat = "{0}?height={1}&file={2}";
                // The media base comes from the environment variable, or from the fallback when it
                // is unset.
                string imageResizerUrl = (System.Environment.GetEnvironmentVariable("NORTAREN_MEDIA_URL") ?? "http://images.example") + "/MobilePhotos/Image.jpg";

                var height = ScreenHelper.ConvertDPIToPixels(100f);

                // With a height of 200 pixels for 100 dp and a background of "a b.png", the result
                // is {base}/MobilePhotos/Image.jpg?height=200&file=a+b.png.
                return String.Format(imageResizerRequestFormat, imageResizerUrl, height, HttpUtility.UrlEncode(backgroundUrl));
            }
        }

        public bool SholdShowHelp
        {
            // Stays true until HelpWasShown stores the flag.
            get { return !SettingManager.GetSetting<bool>("EventHelpWasShown"); }
        }

        public EventsDateListViewModel EventsGroupedCollection
        {
            get;
            private set;
        }

        public void Init(string collectionName, bool isFavoritesView)
        {
            // The second argument combines the name and the mode, so "Events" with true gives
            // "EventsTagsAndIsFavoriteTrue" and each mode gets its own key.
            base.Init(collectionName, collectionName + "TagsAndIsFavorite" + isFavoritesView, isFavoritesView);
            this.BadgeClicksCount = 0;
            this.showFavorites = isFavoritesView;

            this.EventsGroupedCollection = new EventsDateListViewModel();
            // Re-raising both names keeps bindings on the grouped list and on the empty state
            // current whenever its data changes.
            this.EventsGroupedCollection.DataChanged += (s, e) =>
                {
                    base.RaisePropertyChanged("EventsGroupedCollection");
                    base.RaisePropertyChanged("IsEmptyVisible");
                };
        }

        public void HelpWasShown()
        {
            SettingManager.SetSetting("EventHelpWasShown", true);
        }

        protected override IEnumerable<BusinessEntityBase> GetItems()
        {
            // Only items whose ParentId is 0 are listed, which leaves child items out.
            return DataManager.GetItemsWhere("ParentId", 0L, CollectionName);
        }

        protected override void OnItemsUpdated()
        {
            // Init must already have created EventsGroupedCollection, or this line throws.
            // EmptyText is raised again alongside the new items.
            this.EventsGroupedCollection.SourceEvents = Items;
            base.RaisePropertyChanged("EmptyText");
        }
    }
}
