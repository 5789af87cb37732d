/*
 * Builds the profile page for one catalog entry. Init loads the item by id and collection and
 * wraps it in a CatalogItemInfoViewModel. It shares one parameter object between that header and a
 * grouped list of child items. UpdateData reloads the item and rebuilds the contacts, links and
 * child list that the visibility flags read, and closes the page if the item is gone. Init must
 * run before UpdateData, which relies on Info and the stored id and collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Helpers;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Files;
using Nortaren.ViewModels.Notes;
using Nortaren.ViewModels.Experts;

namespace Nortaren.ViewModels.Catalog
{
	public class CatalogItemProfilePageViewModel : BasePageViewModel
	{

		public CatalogItemInfoViewModel Info { get; set; }
		public CatalogGroupedListViewModel CatalogItemsGroupedCollection { get; set;}
		public string ExpertsCollectionTitle { get; set; }

		public string FilesCollectionTitle
		{
			get
			{
				return LocalizationStrings.EventProfilePageViewModelFilesCollectionTitle;
			}
		}

		public string ContactsCollectionTitle
		{
			get
			{
				return LocalizationStrings.CatalogItemProfilePageViewModelContactsCollectionTitle;
			}
		}

		public ExpertsListViewModel ContactsCollection { get; set; }

		public string SubItemsTitle
		{
			get
			{
				return "";
			}
		}

		public string LinksTitle
		{
			get
			{
				return LocalizationStrings.CatalogItemProfilePageViewModelLinksTitle;
			}
		}
		public FilesListViewModel Links { get; set; }

		public bool IsVisibleLinks
		{
			get
			{
				// Missing list, missing items and zero items all hide the links section.
				if (Links == null || Links.Items == null || Links.Items.Count() == 0)
					return false;
				return true;
			}

		}

		public bool IsVisibleContactsCollection
		{
			get
			{
				if (ContactsCollection == null || ContactsCollection.Items == null || ContactsCollection.Items.Count() == 0)
					return false;
				return true;
			}
		}


		public bool IsVisibleSubItems
		{
			get
			{
				// This stays false until UpdateData has filled subCatalogItems.
				if (subCatalogItems == null || subCatalogItems.Count() == 0)
					return false;
				return true;
			}
		}

		public bool IsVisibleBorder
		{
			get
			{
				// The border separates the links and contacts sections, so it is shown when either
				// one is visible.
				if (IsVisibleLinks || IsVisibleContactsCollection)
					return true;
				return false;
			}
		}

		public ICommand EditNoteCommand
		{
			get
			{
				// The note is linked to this item's collection and ID as a Company note, and the
				// page's own init parameters travel serialized with it.
				return new MvxCommand(() => ShowViewModel<NoteViewModel>(new { linkedItemCollectionName = Info.Item.CollectionName, linkedItemId = Info.Item.ID, noteType = NoteType.Company, navigatingParams = SerializerHelper.SerializeInitParamsToString(initParams) }));
			}
		}


		IEnumerable<BusinessEntityBase> contacts;
		long catalogItemId;
		BusinessEntityBase currentCatalogItem;
		List<BusinessEntityBase> subCatalogItems;
		string collectionName;


		public void Init(long id, string collectionName, bool showFavBtn, bool showSchemeBtn, bool isTitleNoVisibleInList = false, int imageHeightInList = 0, bool isPhotoGallery = false, bool showHeaderImage = true)
		{
			catalogItemId = id;
			this.collectionName = collectionName;
			currentCatalogItem = DataManager.GetItem(catalogItemId, this.collectionName);
			Info = new CatalogItemInfoViewModel(currentCatalogItem, showHeaderImage);
			// The same parameter object drives the header and the child list, so both follow the
			// same title, image and button settings.
			var geoInfo = new CatalogItemInfoParameters(imageHeightInList, isTitleNoVisibleInList, showFavBtn, showSchemeBtn, isPhotoGallery);
			Info.SetParameters(geoInfo);

			// The child list is built only here; UpdateData refreshes subCatalogItems but does not
			// rebuild this collection.
			this.CatalogItemsGroupedCollection = new CatalogGroupedListViewModel(GetCatalogItems(), geoInfo);

			RaisePropertyChanged(() => Info);
			RaisePropertyChanged(() => CatalogItemsGroupedCollection);

		}

		public override void UpdateData()
		{
			currentCatalogItem = DataManager.GetItem(catalogItemId, collectionName);
			if (currentCatalogItem == null)
			{
				// The item was deleted or is no longer available, so the page closes instead of
				// showing stale data.
				Close(this);
				return;
			}
			subCatalogItems = DataManager.GetItemsWhere("ParentId", currentCatalogItem.ID, collectionName).ToList();
			Info.Item = currentCatalogItem;
			// Contacts are the entities that the Participants link field refers to.
			contacts = DataManager.GetItemsWithLinkField(Info.Item.Fields["Participants"]);
			ContactsCollection = new ExpertsListViewModel(contacts);
			// Links are parsed from the raw Urls field string.
			Links = new FilesListViewModel((string)Info.Item.Fields["Urls"].Value);
			RaisePropertyChanged(() => Info);
			RaisePropertyChanged("EventsGroupedCollection");
			RaisePropertyChanged("Files");
			RaisePropertyChanged(() => Links);
			RaisePropertyChanged(() => ContactsCollection);
			RaisePropertyChanged(() => IsVisibleBorder);
			RaisePropertyChanged(() => IsVisibleLinks);
			RaisePropertyChanged(() => IsVisibleContactsCollection);
			RaisePropertyChanged(() => IsVisibleSubItems);
			RaisePropertyChanged(() => CatalogItemsGroupedCollection);

		}

		List<BusinessEntityBase> GetCatalogItems()
		{
			return DataManager.GetItemsWhere("ParentId", catalogItemId, collectionName).ToList();
		}

	}
}
