/*
 * Lists the news items of one collection, newest first, and can refresh that collection from the
 * server. Init supplies the collection name, the add-news flag and the photo-feed flag. GetItems
 * reads stored entities, and CreateItemViewModels wraps and sorts them. A refresh subscribes to
 * UpdateManager's finish event and marks the page as refreshing. The handler unsubscribes, reloads
 * or shows an error, and clears the flag. The add command sends the user to authentication or to
 * the news submission page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows.Input;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.BasedViewModels;

namespace Nortaren.ViewModels.News
{
    public class NewsListPageViewModel : BaseFlatListPageViewModel<NewsListItemViewModel>
    {
        /// <summary>
        /// Zero, as set by the public constructor, means no limit. The protected constructor sets a
        /// positive cap on the number of items shown.
        /// </summary>
        private readonly int itemsCountToTake;

        /// <summary>
        /// Kept as a string and read in two ways: compared case-insensitively with "true" for
        /// button visibility, and passed to bool.Parse when item view models are built.
        /// </summary>
        private string allowAddNews;

        private bool isRefreshing;

        public NewsListPageViewModel()
        {
            RefreshNewsCommand = new MvxCommand(
                OnRefreshNews,
                () => !isRefreshing);
        }

        protected NewsListPageViewModel(int itemsCountToTake) : this()
        {
            this.itemsCountToTake = itemsCountToTake;
        }

        public void Init(string collectionName, string allowAddNews, bool isPhotoFeed = false)
        {
            // Tags for the collection are looked up under the collection name with "Tags"
            // appended.
            base.Init(collectionName, collectionName + "Tags");
            // A missing flag counts as "false", so later string comparison and parsing get a
            // value.
            this.allowAddNews = allowAddNews ?? "false";
            IsPhotoFeed = isPhotoFeed;
            IsRefreshing = false;
        }

        public static new string StaticTitle
        {
            get { return Localization.LocalizationStrings.Instance.NewsListPageViewModelStaticTitle; }
        }

        public override string Title
        {
            get { return LocalizationStrings.NewsListPageViewModelTitle; }
        }

        public string AddNewsButtonTitle
        {
            get { return IsPhotoFeed ? LocalizationStrings.NewsListPageViewModelAddPhoto : LocalizationStrings.NewsListPageViewModelAddNews; }
        }

        public bool IsAddNewsButtonVisible
        {
            get { return bool.TrueString.ToLower() == allowAddNews.ToLower(); }
        }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { SetProperty(ref isRefreshing, value); }
        }

        public bool IsPhotoFeed { get; set; }

        public ICommand AddNews
        {
            get
            {
                // A new command object is made on every read. Sign-in is required only when
                // authentication is enabled, the "AllowEditContacts" metadata parameter is not
                // "True" (ignoring case), and the user is not signed in. Otherwise the user goes
                // straight to SendNewsViewModel.
                return new MvxCommand(() =>
                {
                    var authenticationIsEnabled = AuthenticationManager.CheckIfAuthenticationIsEnabled();
                    var allowEditContactsTag =
                        String.Equals(DataManager.GetItemValue<string>("Parameter", "AllowEditContacts", "Metadata"), bool.TrueString,
                                      StringComparison.OrdinalIgnoreCase);
                    if (authenticationIsEnabled && !allowEditContactsTag &&
                        !AuthenticationManager.IsUserAuthenticated)
                        ShowViewModel<AuthenticationViewModel>(new { isNavigatedFromSettingPage = true });
                    else
                        ShowViewModel<SendNewsViewModel>(new { collectionName = CollectionName, isPhotoFeed = IsPhotoFeed });
                });
            }
        }

        public ICommand RefreshNewsCommand { get; private set; }

        public void HandleUpdateCollectionFinished(object sender, UpdateCollectionFinishedEventArgs e)
        {
            // The event is raised for every collection update, so only the finish of this page's
            // collection is handled.
            if (e.InternalColletionName == CollectionName)
            {
                // Unsubscribing here pairs with the subscription in OnRefreshNews, so each refresh
                // gets one handling.
                UpdateManager.UpdateCollectionFinished -= HandleUpdateCollectionFinished;
                RemoveInternetActivity();

                if (e.Success)
                {
                    UpdateData();
                }
                else
                {
                    ShowMessage(LocalizationStrings.NewsListPageViewModelShowMessage);
                }

                // Clearing the flag re-enables the refresh command whether the update succeeded or
                // failed.
                IsRefreshing = false;

                RaisePropertyChanged("IsEmptyVisible");
            }
        }

        protected override IEnumerable<NewsListItemViewModel> CreateItemViewModels(IEnumerable<BusinessEntityBase> items)
        {
            // Items are sorted by PublicationDate, newest first, before any cap. A cap of 3
            // therefore keeps the three most recent.
            var itemViewModels = from item in items.OrderByDescending(item => item.Fields["PublicationDate"].Value)
                                 select new NewsListItemViewModel(item, CollectionName, bool.Parse(allowAddNews), IsPhotoFeed);
            if (itemsCountToTake > 0)
            {
                return itemViewModels.Take(itemsCountToTake);
            }
            return itemViewModels;
        }

        protected override IEnumerable<BusinessEntityBase> GetItems()
        {
            return DataManager.GetItems(CollectionName);
        }

        private void OnRefreshNews()
        {
            // Nothing happens while a conference-wide update is running.
            if (!UpdateManager.IsConferenceUpdating)
            {
                // Removing the handler before adding it keeps it subscribed once, even if earlier
                // refreshes left it attached.
                UpdateManager.UpdateCollectionFinished -= HandleUpdateCollectionFinished;
                UpdateManager.UpdateCollectionFinished += HandleUpdateCollectionFinished;

                IsRefreshing = true;

                AddInternetActivity();
                UpdateManager.UpdateCollection(CollectionName);
            }
        }
    }
}
