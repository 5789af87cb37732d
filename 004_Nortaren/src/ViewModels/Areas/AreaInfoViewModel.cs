/*
 * Backs the info block on an area's profile. It reads the area's Description, SchemeUrl, MapPoint
 * and Address fields to decide which texts and buttons show, and turns taps into navigation to the
 * map, the scheme page or the sub-area list. It reuses AreaListItemViewModel's Item and
 * collectionNames, which the constructor fills directly. collectionNames must hold the keys
 * collectionName and eventsCollectionName, or the dictionary indexer throws KeyNotFoundException
 * when a command or VisibilitySchemeButton runs.
 */
using Cirrious.MvvmCross.Commands;
using Nortaren.Converters;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Nortaren.ViewModels.Areas
{
    public class AreaInfoViewModel : AreaListItemViewModel
    {
        public AreaInfoViewModel(BusinessEntityBase currentArea, Dictionary<string, string> collectionNames)
        {
            this.collectionNames = collectionNames;
            Item = currentArea;
        }

        public string AreaDescription
        {
            get
            {
                // A new converter is made on each read, and the raw Description HTML is passed
                // through StyleHtmlConverter before it is bound.
                var converter = new HtmlConverter();
                return converter.StyleHtmlConverter(Item.Fields["Description"].Value);
            }
        }

        public bool IsAreaDescriptionVisible
        {
            get { return !string.IsNullOrWhiteSpace(Item.Fields["Description"].Value); }
        }

        /// <summary>
        /// The button shows when the area has its own scheme. Failing that, it shows when at least
        /// one item in the same collection has this area's ID as its ParentId; that second check
        /// queries DataManager on every read.
        /// </summary>
        public bool VisibilitySchemeButton
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Item.Fields["SchemeUrl"].Value))
                    return true;

                var childAreas = DataManager.GetItemsWhere("ParentId", Item.ID, collectionNames["collectionName"]);
                if (childAreas != null && childAreas.Count() != 0)
                    return true;

                return false;
            }
        }

        public bool VisibilityPinButton
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Item.Fields["MapPoint"].Value) || !string.IsNullOrWhiteSpace(Item.Fields["Address"].Value))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Falls back in two steps: Address if it has text, else a fixed localized label when only
        /// MapPoint is set, else null. For example, a blank Address with MapPoint "1.5,2.5" gives
        /// the label.
        /// </summary>
        public string AddressLabelTitle
        {
            get
            {
                var text = Item.Fields["Address"].Value;
                if (string.IsNullOrWhiteSpace(text))
                {
                    text = string.IsNullOrEmpty(Item.Fields["MapPoint"].Value)
                        ? null
                        : LocalizationStrings.AreaInfoViewModelAddressLabelTitle;
                }

                return text;
            }
        }

        /// <summary>
        /// Follows the same branch as GoSchemeOrSubCommand: the scheme title when SchemeUrl is set,
        /// otherwise the sub-areas title.
        /// </summary>
        public string SubAreasTitle
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Item.Fields["SchemeUrl"].Value))
                    return LocalizationStrings.AreaInfoViewModelSubareasTitleSheme;    
                return LocalizationStrings.AreaInfoViewModelSubareasTitleAreas;
            }
        }

        public ICommand GoMapCommand
        {
            get
            {
                return new MvxRelayCommand(
                    () =>
                    {
                        // A tap with no MapPoint does nothing. The map opens on the area's parent,
                        // so it shows this area's siblings, with this area's ID as the pin to
                        // single out.
                        if (!string.IsNullOrEmpty(Item.Fields["MapPoint"].Value))
                        {
                            RequestNavigate<MapViewModel>(new { id = Item.ID, parentId = (long)Item.Fields["ParentId"].Value, collectionName = collectionNames["collectionName"], eventsCollectionName = collectionNames["eventsCollectionName"] });
                        }
                    });
            }
        }

        public ICommand GoSchemeOrSubCommand
        {
            get
            {
                return new MvxRelayCommand(
                    () =>
                    {
                        // A scheme takes priority, so only areas without a SchemeUrl open the list
                        // of their child areas.
                        if (!string.IsNullOrWhiteSpace(Item.Fields["SchemeUrl"].Value))
                        {
                            RequestNavigate<AreaDisplayHtmlPageViewModel>(new { areaId = Item.ID, collectionName = collectionNames["collectionName"] });
                            return;
                        }
                        RequestNavigate<AreasListPageViewModel>(new { id = Item.ID, collectionName = collectionNames["collectionName"], eventsCollectionName = collectionNames["eventsCollectionName"] });
                    });
            }
        }
    }
}
