/*
 * Backs the detail page of one catalog item: its own fields, its participants as an experts list,
 * its child catalog items and its links. The constructor loads the item and prepares an empty
 * child list. UpdateData refreshes the item, derives the other three sections from its fields and
 * raises the notifications the view binds to. The visibility flags hide sections that are null or
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Experts;
using Nortaren.ViewModels.Files;

namespace Nortaren.ViewModels.Catalog
{
    public class CatalogItemProfilePageViewModel : BasePageViewModel
    {
        private IEnumerable<BusinessEntityBase> contacts;

        private Dictionary<string, string> CollectionNames;
        private Dictionary<string, string> ExpertCollectionNames;

        /// <summary>
        /// collectionName names the catalog collection the id belongs to; expertsCollectionNames
        /// names the collection holding the participant records.
        /// </summary>
        public CatalogItemProfilePageViewModel(long id, string collectionName, string expertsCollectionNames)
        {
            CollectionNames = new Dictionary<string, string>();
            CollectionNames.Add("collectionName", collectionName);
            CollectionNames.Add("expertsCollectionNames", expertsCollectionNames);

            // The experts list gets its own map: the participant collection becomes its main
            // "collectionName", alongside fixed event and group collection names.
            ExpertCollectionNames = new Dictionary<string, string>();
            ExpertCollectionNames.Add("collectionName", expertsCollectionNames);
            ExpertCollectionNames.Add("eventsCollectionName", "Events");
            ExpertCollectionNames.Add("expertsGroups", "ParticipantsGroups");

            // Info loads the record right away through DataManager; SubItems holds no items until
            // UpdateData runs.
            Info = new CatalogItemViewModel(id, CollectionNames);
            SubItems = new CatalogItemsListViewModel(CollectionNames);
        }

        public CatalogItemViewModel Info { get; set; }

        public string ContactsCollectionTitle { get { return LocalizationStrings.CatalogItemProfilePageViewModelContactsCollectionTitle; } }

        public ExpertsListViewModel ContactsCollection { get; set; }

        public string SubItemsTitle { get { return ""; } }

        public CatalogItemsListViewModel SubItems { get; set; }

        public string LinksTitle { get { return LocalizationStrings.CatalogItemProfilePageViewModelLinksTitle; } }

        public FilesListViewModel Links { get; set; }

        /// <summary>
        /// False when there is no list, no item sequence or zero items; Count() walks the sequence
        /// on each read, and the two flags below follow the same rule.
        /// </summary>
        public bool IsVisibleLinks
        {
            get
            {
                if (Links == null
                    || Links.Items == null
                    || Links.Items.Count() == 0)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsVisibleContactsCollection
        {
            get
            {
                if (ContactsCollection == null
                    || ContactsCollection.Items == null
                    || ContactsCollection.Items.Count() == 0)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsVisibleSubItems
        {
            get
            {
                if (SubItems == null
                    || SubItems.Items == null
                    || SubItems.Items.Count() == 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The border depends on links and contacts only; child items do not affect it.
        /// </summary>
        public bool IsVisibleBorder
        {
            get
            {
                if (IsVisibleLinks || IsVisibleContactsCollection)
                {
                    return true;
                }
                return false;
            }
        }

        public override void UpdateData()
        {
            // Info is refreshed first because the participants, the links and the child lookup all
            // read from Info.Item.
            Info.UpdateData();
            // The Participants field is read as a string and resolved to records in the experts
            // collection; a non-string value makes the cast throw.
            contacts = DataManager.GetItemsWithIdsString((string)Info.Item.Fields["Participants"].Value, CollectionNames["expertsCollectionNames"]);
            ContactsCollection = new ExpertsListViewModel(contacts, ExpertCollectionNames);

            // The item's ID serves as the parent id, so the list shows this item's direct
            // children.
            SubItems.UpdateData(Info.Item.ID);

            Links = new FilesListViewModel((string)Info.Item.Fields["Urls"].Value);

            // Links and ContactsCollection are new objects and need their own notifications;
            // SubItems keeps its instance, so only its visibility flag is raised.
            RaisePropertyChanged("Links");
            RaisePropertyChanged("ContactsCollection");
            RaisePropertyChanged("IsVisibleBorder");

            RaisePropertyChanged("IsVisibleLinks");
            RaisePropertyChanged("IsVisibleContactsCollection");
            RaisePropertyChanged("IsVisibleSubItems");
        }
    }
}
