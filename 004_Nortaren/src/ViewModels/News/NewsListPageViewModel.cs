/*
 * Shows the news list for one named collection and lets the user refresh it from the server or
 * open the page for sending news. The constructor subscribes to the update manager's
 * UpdateCollectionFinished event, builds the child NewsListViewModel and loads the local items.
 * RefreshNewsCommand starts an update, and HandleUpdateCollectionFinished ends it by reloading the
 * list and raising the visibility flags.
 */
namespace Nortaren.ViewModels.News
{
    using System;
    using System.Windows.Input;
    using Cirrious.MvvmCross.Commands;
    using Nortaren.Mobile.Core;
    using Nortaren.Mobile.Core.BL.Managers;
    using System.Collections.Generic;

    public class NewsListPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Holds one entry under the key "collectionName". This same dictionary instance is handed
        /// to NewsListViewModel, so both view models read the same collection name.
        /// </summary>
        private Dictionary<string, string> CollectionNames;
        private string allowAddNews;

        public NewsListPageViewModel(string collectionName, string allowAddNews)
        {
            // A null argument becomes "false", so IsAddNewsButtonVisible can call ToLower without
            // a null check.
            this.allowAddNews = allowAddNews ?? "false";
            CollectionNames = new Dictionary<string, string>();
            CollectionNames.Add("collectionName", collectionName);

            UpdateManager.UpdateCollectionFinished += new WeakEventHandler<UpdateCollectionFinishedEventArgs>(HandleUpdateCollectionFinished).Handler;
            // NewsList must exist before UpdateData runs on the next lines, because UpdateData
            // dereferences it.
            this.NewsList = new NewsListViewModel(CollectionNames);
            this.IsRefreshing = false;
            this.UpdateData();
        }

        public static string StaticTitle
        {
            get
            {
                return Nortaren.Localization.LocalizationStrings.Instance.NewsListPageViewModelStaticTitle;
            }
        }

        public NewsListViewModel NewsList { get; set; }

        public override string Title
        {
            get
            {
                return LocalizationStrings.NewsListPageViewModelTitle;
            }
        }

        public bool IsEmptyVisible
        {
            get
            {
                // Before the list or its items exist this returns false, so IsNewsListVisible is
                // true rather than showing the empty message.
                if (this.NewsList == null || this.NewsList.Items == null)
                {
                    return false;
                }

                return this.NewsList.Items.Count == 0;
            }
        }

        public bool IsNewsListVisible
        {
            get { return !this.IsEmptyVisible; }
        }

        public bool IsAddNewsButtonVisible
        {
            get
            {
                // The comparison ignores case against "true": "True" or "TRUE" shows the button,
                // and "false", "yes" or the null default hides it.
                return bool.TrueString.ToLower() == this.allowAddNews.ToLower();
            }
        }

        public bool IsRefreshing { get; set; }

        public ICommand AddNews
        {
            get
            {
                return new MvxRelayCommand(() => { RequestNavigate<SendNewsViewModel>(); });
            }
        }

        public ICommand RefreshNewsCommand
        {
            get
            {
                return new MvxRelayCommand(() =>
                {
                    // No new update starts while the update manager reports one in progress, so
                    // repeated pulls do not stack requests.
                    if (UpdateManager.IsConferenceUpdating == false)
                    {
                        this.IsRefreshing = true;
                        // Paired with RemoveInternetActivity in HandleUpdateCollectionFinished,
                        // which runs on both success and failure.
                        AddInternetActivity();
                        UpdateManager.UpdateCollection(CollectionNames["collectionName"]);
                        RaisePropertyChanged(() => this.IsRefreshing);
                    }
                });
            }
        }

        public override void UpdateData()
        {
            this.NewsList.UpdateData();
            RaisePropertyChanged(() => this.IsEmptyVisible);
        }

        public void HandleUpdateCollectionFinished(object sender, UpdateCollectionFinishedEventArgs e)
        {
            // The event is raised for every collection update, so results for other collections
            // are ignored here and leave IsRefreshing unchanged.
            if (e.InternalColletionName == CollectionNames["collectionName"])
            {
                RemoveInternetActivity();
                if (e.Success)
                {
                    this.UpdateData();
                }
                else
                {
                    ShowMessage(LocalizationStrings.NewsListPageViewModelShowMessage);
                }

                this.IsRefreshing = false;
                RaisePropertyChanged(() => this.IsRefreshing);
                RaisePropertyChanged(() => this.IsEmptyVisible);
                RaisePropertyChanged(() => this.IsNewsListVisible);
            }
        }
    }
}
