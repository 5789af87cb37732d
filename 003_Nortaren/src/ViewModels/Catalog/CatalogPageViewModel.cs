/*
 * Drives a catalog page, where Init sets up the base list and creates a
 * CatalogCategoryListViewModel that shows the entries. Items come from the base class, and
 * OnItemsUpdated copies them into CatalogItemsList.SourceCatalog. Setting SearchText instead
 * filters Items by Title and Subtitle before copying. After either path the child list is
 * refreshed, and notifications for CatalogItemsList and IsEmptyVisible make the view rebind. Init
 * must run before any search or update, since both read CatalogItemsList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ViewModels.Catalog
{
    public class CatalogPageViewModel : BaseListPageViewModel
    {
        public bool IsPhotoGallery { get; private set; }

        private string title;

        public string EmptyText
        {
            get
            {
                return showFavorites ? LocalizationStrings.CatalogFavoritesEmpty : LocalizationStrings.CatalogEmpty; 
            }
        }

        #region Search

        private string searchText;

        public bool DisableSearch { get; private set; }

        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Checking for equality means that assigning the same text again neither refilters
                // nor notifies.
                if (searchText != value)
                {
                    searchText = value;
                    ApplySearchFilter();
                    RaisePropertyChanged(() => SearchText);
                }
            }
        }

        #endregion

        public void Init(string collectionName, string catalogTagsCollectionName, bool isTitleNoVisibleInList = false, int imageHeightInList = 0, bool showFavBtn = true, bool showSchemeBtn = false, bool isFavoritesView = false, bool isPhotoGallery = false, bool disableSearch = false)
        {
            // The tags setting key joins the collection name with the favourites flag, so "Menu"
            // with isFavoritesView true gives "MenuTagsAndIsFavoriteTrue". The favourites view and
            // the full view therefore keep separate settings. The base gets showFavorites false,
            // and the real flag is assigned right after.
            base.Init(collectionName: collectionName, tagsSettingName: collectionName + "TagsAndIsFavorite" + isFavoritesView, showFavorites: false);
            IsPhotoGallery = isPhotoGallery;
            // Image height is set on CatalogPhotoManager rather than on this instance.
            CatalogPhotoManager.ImageHeightInList = imageHeightInList;
            // In the favourites view a requested-hidden favourite button is turned back on; a true
            // showFavBtn is left as it is.
            if (!showFavBtn) {
                showFavBtn = isFavoritesView;
            }
            this.showFavorites = isFavoritesView;
            DisableSearch = disableSearch;
            CatalogItemsList = new CatalogCategoryListViewModel();
            CatalogItemsList.Init(imageHeightInList, isTitleNoVisibleInList, showFavBtn, showSchemeBtn, isFavoritesView, isPhotoGallery);
            // Switching category in the child list changes both what is shown and whether it is
            // empty, so both bindings are raised again.
            CatalogItemsList.CategoryChanged += (s, e) =>
            {
                RaisePropertyChanged("CatalogItemsList");
                RaisePropertyChanged("IsEmptyVisible");
            };
        }

        public CatalogCategoryListViewModel CatalogItemsList { get; private set; }

        public bool TitleVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(title);
            }
        }

        public override string Title
        {
            get { return title; }
        }

        public override bool IsEmptyVisible
        {
            get
            {
                // Before Init or before the first load nothing can be shown, so the empty
                // placeholder counts as visible.
                if (CatalogItemsList == null || CatalogItemsList.SourceCatalog == null) {
                    return true;
                }
                return CatalogItemsList.SourceCatalog.Count == 0;
            }
        }

        public override void UpdateData()
        {
            base.UpdateData();
            RaisePropertyChanged("CatalogItemsList");
            RaisePropertyChanged("IsEmptyVisible");
        }


        #region BaseListPageViewModel

        protected override IEnumerable<BusinessEntityBase> GetItems()
        {
            // Only top-level entries of this collection, those whose ParentId is 0, are loaded.
            return DataManager.GetItemsWhere("ParentId", 0L, CollectionName);
        }

        // The catalog's favourites are its rated items, which CatalogItemsList picks out.
        protected override IEnumerable<BusinessEntityBase> GetFavoriteItems()
        {
            return GetItems();
        }

        protected override void OnItemsUpdated()
        {
            // ToList gives the child list its own copy of Items.
            CatalogItemsList.SourceCatalog = Items.ToList();
            CatalogItemsList.UpdateData();
            RaisePropertyChanged(() => CatalogItemsList);
        }

        #endregion

        private void ApplySearchFilter()
        {
            IEnumerable<BusinessEntityBase> searchResult;
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                // Splitting on spaces and newlines with empty entries dropped turns "red  chair"
                // into ["red","chair"]. Text that is only whitespace never reaches this point.
                var searchWords = searchText.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (searchWords.Length > 1)
                {
                    // With several words, every word must appear in Title or Subtitle, in any
                    // order. For example, "chair red" matches the Title "Red chair".
                    searchResult =
                        Items.Where(
                            o => ContainsSearchWords(o, searchWords, "Title", "Subtitle"));
                }
                else
                {
                    // A single word is joined back into a plain string, so any spaces typed around
                    // it are ignored.
                    searchResult =
                        Items.Where(o => ContainsSearchRequest(o, string.Join(string.Empty, searchWords)));
                }
                CatalogItemsList.SourceCatalog = searchResult.ToList();
            }
            else
            {
                CatalogItemsList.SourceCatalog = Items.ToList();
            }
			// This runs on both branches, so clearing the search restores the full list.
			CatalogItemsList.UpdateData();
            RaisePropertyChanged(() => CatalogItemsList);
            RaisePropertyChanged(() => IsEmptyVisible);
		}

        private bool ContainsSearchRequest(BusinessEntityBase entity, string request)
        {
            return ContainsSearchRequest(entity, "Title", request) || 
                ContainsSearchRequest(entity, "Subtitle", request);
        }

        private bool ContainsSearchWords(BusinessEntityBase entity, string[] searchWords, params string[] fieldKeys)
        {
            // Any runs over the fields inside All over the words, so each word needs at least one
            // field containing it. Splitting non-blank text always yields at least one word.
            return searchWords.All(word => fieldKeys.Any(fieldKey => ContainsSearchRequest(entity, fieldKey, word)));
        }

        private bool ContainsSearchRequest(BusinessEntityBase entity, string searchRequest, params string[] fieldKeys)
        {
            return fieldKeys.Any(fieldKey => ContainsSearchRequest(entity, fieldKey, searchRequest));
        }

        private bool ContainsSearchRequest(BusinessEntityBase entity, string fieldKey, string searchRequest)
        {
            // An entity lacking the field simply doesn't match instead of throwing.
            if (!entity.Fields.Contains(fieldKey)) {
                return false;
            }
            var text = entity.Fields[fieldKey].Value as string;
            // Non-string values never match. The test is a case-insensitive substring search under
            // the current culture, so "CHA" matches "chair".
            return text != null && text.IndexOf(searchRequest, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }
}
