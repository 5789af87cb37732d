/*
 * Backs the header of an area's profile. It wraps one area entity and derives display values from
 * its Description, MapPoint, Address and SchemeUrl fields. It also offers commands that open the
 * map, or open either a scheme or the list of sub-areas. The choice between scheme and sub-areas
 * rests on SchemeInfoPageId, which is looked up in a metadata parameter that maps collection names
 * to info page ids. That lookup runs only in the constructor and in Init, so assigning Item later
 * leaves SchemeInfoPageId as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Converters;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Scheme;

namespace Nortaren.ViewModels.Areas
{
    public class AreaInfoViewModel : AreaListItemViewModel
    {
        /// <summary>
        /// The base constructor stores the entity as Item before this body runs, so the scheme
        /// lookup can read its collection name.
        /// </summary>
        public AreaInfoViewModel(BusinessEntityBase currentArea)
            : base(currentArea)
        {
            GetSchemeInfoPageId();

            RaisePropertyChanged(() => SchemeInfoPageId);
            RaisePropertyChanged(() => VisibilitySchemeButton);
        }

        public void Init(string areaId, string collectionName)
        {
            // Missing arguments leave Item and SchemeInfoPageId untouched.
            if (string.IsNullOrEmpty(areaId) || string.IsNullOrEmpty(collectionName))
            {
                return;
            }

            try
            {
                long id;
                // If areaId is not a number, TryParse leaves id at 0 and the item with id 0 is
                // requested. Any exception from loading or from the lookup is swallowed by the
                // catch below.
                long.TryParse(areaId, out id);
                Item = DataManager.GetItem(id, collectionName);

                GetSchemeInfoPageId();

                RaisePropertyChanged(() => SchemeInfoPageId);
                RaisePropertyChanged(() => VisibilitySchemeButton);
            }
            catch (Exception)
            {
            }
        }

        public string AreaDescription
        {
            get
            {
                return HtmlConverter.BuildHtml((string) Item.Fields["Description"].Value);
            }
        }

        public bool IsAreaDescriptionVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace((string) Item.Fields["Description"].Value);
            }
        }

        public string SchemeInfoPageId
        {
            get;
            private set;
        }

        public bool VisibilitySchemeButton
        {
            get
            {
                // True when the collection has a scheme info page; otherwise true when at least
                // one area in the same collection names this one as its ParentId. The child query
                // runs on every read.
                if (!string.IsNullOrWhiteSpace(SchemeInfoPageId))
                {
                    return true;
                }

                var areasInArea = DataManager.GetItemsWhere("ParentId", Item.ID, Item.CollectionName);

                if (areasInArea != null && areasInArea.Any())
                {
                    return true;
                }

                return false;
            }
        }

        public bool VisibilityPinButton
        {
            get
            {
                if (!string.IsNullOrWhiteSpace((string) Item.Fields["MapPoint"].Value)
                    || !string.IsNullOrWhiteSpace((string) Item.Fields["Address"].Value))
                {
                    return true;
                }

                return false;
            }
        }

        public string AddressLabelTitle
        {
            get
            {
                var address = Item.GetValueOrDefault<string>("Address");
                // Prefers the address text. With no address it shows a localized generic title
                // only when a map point exists, and null when neither is set.
                return string.IsNullOrWhiteSpace(address)
                    ? string.IsNullOrEmpty((string) Item.Fields["MapPoint"].Value)
                        ? null
                        : LocalizationStrings.AreaInfoViewModelAddressLabelTitle
                    : address;
            }
        }

        public string SubAreasTitle
        {
            get
            {
                return !string.IsNullOrWhiteSpace((string) Item.Fields["SchemeUrl"].Value)
                           ? LocalizationStrings.AreaInfoViewModelSubareasTitleSheme
                           : LocalizationStrings.AreaInfoViewModelSubareasTitleAreas;
            }
        }

        public ICommand GoMapCommand
        {
            get
            {
                return new MvxCommand(() =>
                    {
                        // Without a map point the command does nothing. The parent id lets the map
                        // load this area together with its siblings.
                        if (!string.IsNullOrEmpty((string) Item.Fields["MapPoint"].Value))
                        {
                            ShowViewModel<MapViewModel>(new
                                {
                                    id = Item.ID,
                                    parentId = Item.GetValue<long>("ParentId"),
                                    collectionName = Item.CollectionName
                                });
                        }
                    });
            }
        }

        public ICommand GoSchemeOrSubCommand
        {
            get
            {
                return new MvxCommand(
                    () =>
                        {
                            // A configured scheme info page wins: SchemeViewModel receives the
                            // InfoPages collection, that page id and this area as the selected
                            // item. Otherwise the list of this area's children is opened.
                            if (!string.IsNullOrWhiteSpace(SchemeInfoPageId))
                            {
                                ShowViewModel<SchemeViewModel>(new
                                    {
                                        collectionName = Item.CollectionName,
                                        infoPageCollectionName = "InfoPages",
                                        infoPageId = SchemeInfoPageId,
                                        selectedItemId = Item.ID
                                    });
                                return;
                            }

                            ShowViewModel<AreasListPageViewModel>(new
                                {
                                    id = Item.ID ,
                                    collectionName = Item.CollectionName
                                });

                        });
            }
        }

        private void GetSchemeInfoPageId()
        {
            if (Item != null)
            {
                string catalogCollectionNamesInfoId = DataManager.GetItemValue<string>("Parameter",
                                                                                       "CatalogCollectionNamesInfoPageIds",
                                                                                       "Metadata");
                if (catalogCollectionNamesInfoId != null)
                {
                    // The parameter holds one mapping per line: a collection name and an info page
                    // id separated by a single space. Lines that don't split into exactly two
                    // parts are dropped, so the line "Areas 15" maps Areas to 15.
                    string[] arrCatalogCollectionNamesInfoId = catalogCollectionNamesInfoId.Split(new[] {'\n'},
                                                                                                  StringSplitOptions.
                                                                                                      RemoveEmptyEntries);

                    // A collection name that appears on two lines makes ToDictionary throw. Init
                    // swallows that exception, but the constructor passes it on.
                    Dictionary<string, string> dictCatalogCollectionNamesInfoId =
                        arrCatalogCollectionNamesInfoId.Select(s => s.Split(new[] {' '}))
                            .Where(kV => kV.Count() == 2)
                            .ToDictionary(kV => kV[0], kV => kV[1]);

                    // An unlisted collection sets the id to null. When the parameter is missing or
                    // Item is null, the previous value is kept.
                    SchemeInfoPageId = dictCatalogCollectionNamesInfoId.ContainsKey(Item.CollectionName)
                                           ? dictCatalogCollectionNamesInfoId[Item.CollectionName]
                                           : null;
                }
            }
        }
    }
}
