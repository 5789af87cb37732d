/*
 * Keeps a catalog entry list, rebuilds a grouped view of it, and tracks which category group is
 * selected. Setting SourceCatalog runs UpdateData, which filters to favorites when asked and
 * regroups. It then refreshes Categories from the group keys, which keeps or resets
 * CurrentCategory. CurrentCatalogItemsGroup is looked up by that key. UpdateData reads the
 * parameters and favorites flag stored by Init, so Init has to run first for them to take effect.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Catalog;

#endregion

namespace Nortaren.ViewModels.Catalog
{
    /// <summary>
    /// ViewModel категорий каталога.
    /// </summary>
    public class CatalogCategoryListViewModel : BaseViewModel
    {
        /// <summary>
        /// Сгруппированный список.
        /// </summary>
        private CatalogGroupedListViewModel groupedCatalogItems;

        /// <summary>
        /// Категории.
        /// </summary>
        private List<string> categories;

        /// <summary>
        /// Текущая категория.
        /// </summary>
        private string currentCategory;

        /// <summary>
        /// Текущий список записей каталога.
        /// </summary>
        private List<BusinessEntityBase> sourceCatalog;

        /// <summary>
        /// Параметры для отображения элемента каталога.
        /// </summary>
        private CatalogItemInfoParameters itemParameters;

        /// <summary>
        /// Признак того, что это представление избранного.
        /// </summary>
        private bool isFavoritesView;

        public List<BusinessEntityBase> SourceCatalog
        {
            get
            {
                return this.sourceCatalog;
            }

            set
            {
                this.sourceCatalog = value;

                // Must precede the Categories update, because the keys are read from the grouping
                // rebuilt here.
                this.UpdateData();

                this.Categories =
                    this.GroupedCatalogItems.GropedItems.Select(o => o.Key).ToList();

                // Raised even when the selected key stays the same, so subscribers also hear about
                // regrouped item contents.
                if (this.CategoryChanged != null)
                {
                    this.CategoryChanged(this, EventArgs.Empty);
                }
            }
        }

        public CatalogGroupedListViewModel GroupedCatalogItems
        {
            get
            {
                return this.groupedCatalogItems;
            }
        }

        public List<string> Categories
        {
            get
            {
                return this.categories;
            }

            set
            {
                // The comparison ignores order: the same count with every new key present in the
                // old list counts as unchanged, so [A,B] followed by [B,A] keeps the old list and
                // its order.
                bool currentListIsChanged = false;
                if (this.categories != null && this.categories.Count == value.Count)
                {
                    foreach (string v in value)
                    {
                        if (this.categories.Contains(v) == false)
                        {
                            currentListIsChanged = true;
                            break;
                        }
                    }
                }
                else
                {
                    // With no previous list, or a different count, the list is always replaced.
                    currentListIsChanged = true;
                }

                if (currentListIsChanged)
                {
                    this.categories = value;

                    if (this.categories.Count != 0)
                    {
                        // Keeps the selection if its key survives, otherwise falls back to the
                        // first key; for example, selection "X" with new keys ["A","B"] becomes
                        // "A".
                        if (value.Contains(this.CurrentCategory) == false)
                        {
                            this.CurrentCategory = value.First();
                        }
                        else
                        {
                            // The setter's equality check makes this a no-op, so the explicit
                            // notifications below are what tell the view.
                            this.CurrentCategory = this.currentCategory;
                        }
                    }
                    else
                    {
                        this.CurrentCategory = null;
                    }

                    // Raised unconditionally because a kept selection does not trigger the
                    // setter's own notifications.
                    this.RaisePropertyChanged("Categories");
                    this.RaisePropertyChanged("CurrentCategory");
                    this.RaisePropertyChanged("CurrentCatalogItemsGroup");
                }
            }
        }

        public string CurrentCategory
        {
            get
            {
                return this.currentCategory;
            }

            set
            {
                // Stops repeated assignments of the same key from raising notifications and
                // CategoryChanged.
                if (value == this.currentCategory)
                {
                    return;
                }

                this.currentCategory = value;

                this.RaisePropertyChanged("CurrentCategory");
                this.RaisePropertyChanged("CurrentCatalogItemsGroup");

                if (this.CategoryChanged != null)
                {
                    this.CategoryChanged(this, EventArgs.Empty);
                }
            }
        }

        public GroupedListGroupeViewModel<string, BusinessEntityBase, CatalogItemInfoViewModel>
            CurrentCatalogItemsGroup
        {
            get
            {
                // Returns null before any grouping exists, or when no group matches, such as when
                // CurrentCategory is null after an empty list.
                return this.GroupedCatalogItems
                           != null
                               ? this.GroupedCatalogItems.GropedItems.FirstOrDefault(o => o.Key == this.CurrentCategory)
                               : null;
            }
        }

        public int CheckedCategoryId
        {
            get
            {
                // Gives -1 when the current category is null or absent from the list.
                return this.Categories.IndexOf(this.CurrentCategory);
            }

            set
            {
                // Value must be a valid index into Categories, since it is used without a range
                // check.
                this.CurrentCategory = this.Categories[value];
            }
        }

        public MvxCommand<int> CategorySelectionChangedCommand
        {
            get
            {
                // Out-of-range indexes such as -1 are ignored, leaving the selection unchanged.
                return new MvxCommand<int>(
                    index =>
                        {
                            if (index >= 0 && index < this.Categories.Count)
                            {
                                this.CurrentCategory = this.Categories[index];
                            }
                        });
            }
        }

        public event EventHandler CategoryChanged;

        /// <summary>
        /// Only stores display settings and the favorites flag; the data arrives through
        /// SourceCatalog.
        /// </summary>
        public void Init(
            int imageHeightInList,
            bool isTitleNoVisibleInList,
            bool showFavBtn,
            bool showSchemeBtn,
            bool isFavoritesView,
            bool isPhotoGallery)
        {
            this.itemParameters = new CatalogItemInfoParameters(
                imageHeightInList, isTitleNoVisibleInList, showFavBtn, showSchemeBtn, isPhotoGallery);
            this.isFavoritesView = isFavoritesView;
        }

        public override void UpdateData()
        {
            base.UpdateData();

            // Favorites keep only entries whose RatingUserVote value is non-null and not equal to
            // the double 0.
            if (this.isFavoritesView)
            {
                // Overwrites the stored list, so the SourceCatalog getter afterwards returns the
                // filtered entries.
                this.sourceCatalog =
                    this.sourceCatalog.Where(
                        item =>
                        item.Fields.Contains("RatingUserVote")
                        && item.Fields["RatingUserVote"].Value != null
                        && !item.Fields["RatingUserVote"].Value.Equals(0d)).ToList();
            }

            this.groupedCatalogItems = new CatalogGroupedListViewModel(this.sourceCatalog, this.itemParameters);
            this.RaisePropertyChanged("GroupedCatalogItems");
        }
    }
}
