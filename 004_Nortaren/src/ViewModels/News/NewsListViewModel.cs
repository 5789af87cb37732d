/*
 * Turns the items of one data collection into a list of NewsListItemViewModel rows, newest
 * publication date first. The collection name is read from the shared dictionary at every reload,
 * and each reload replaces Items with a new collection.
 */
namespace Nortaren.ViewModels.News
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using Cirrious.MvvmCross.ViewModels;
    using Nortaren.Mobile.Core.BL.Contracts;
    using Nortaren.Mobile.Core.DAL;
    using Nortaren.ViewModels.BasedViewModels;
    using System.Collections.Generic;

    public class NewsListViewModel : BaseListViewModel<BusinessEntityBase, NewsListItemViewModel>
    {
        private Dictionary<string, string> CollectionNames;

        public NewsListViewModel(Dictionary<string, string> collectionNames)
        {
            this.CollectionNames = collectionNames;
        }

        public override void UpdateData()
        {
            // -1 means no limit, so every item in the collection is loaded.
            UpdateData(-1);
        }

        public void UpdateData(int itemsCountToTake)
        {
            // Items are sorted by the value of their PublicationDate field in descending order, so
            // the newest comes first.
            var orderedNews = DataManager.GetItems(CollectionNames["collectionName"]).OrderByDescending(o => o.Fields["PublicationDate"].Value);

            // Only a positive count limits the list. For example, 3 keeps the three newest items,
            // while 0 or -1 keeps all of them.
            if (itemsCountToTake > 0)
            {
                Items = new ObservableCollection<NewsListItemViewModel>(orderedNews.Select(news => new NewsListItemViewModel(news, CollectionNames["collectionName"], false, false)).Take(itemsCountToTake));
            }
            else
            {
                Items = new ObservableCollection<NewsListItemViewModel>(orderedNews.Select(news => new NewsListItemViewModel(news, CollectionNames["collectionName"], false, false)));
            }

            RaisePropertyChanged("NewsViewModelList");
        }
    }
}
