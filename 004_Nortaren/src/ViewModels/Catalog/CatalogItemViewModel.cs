/*
 * Wraps one catalog record for display, both as a row in a catalog list and as the header of its
 * detail page. Text properties read named fields from Item, and the visibility flags report
 * whether a field holds non-blank text. Tapping opens the detail page for this record and forwards
 * the entries of the collection-name map.
 */
using System;
using System.Collections.Generic;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.BasedViewModels;

namespace Nortaren.ViewModels.Catalog
{
    public class CatalogItemViewModel : ListItemViewModel<BusinessEntityBase>
    {
        /// <summary>
        /// Leaves Item and the collection map unset.
        /// </summary>
        public CatalogItemViewModel( )
        {
        }

        public CatalogItemViewModel(long id, Dictionary<string, string> collectionNames)
        {
            this.collectionNames = collectionNames;
            // The record is fetched immediately using the map's "collectionName" entry, so the map
            // must hold that key.
            Item = DataManager.GetItem(id, this.collectionNames["collectionName"]);
        }

        private Dictionary<string, string> collectionNames;
		
        public override string Title { get { return ((string)Item.Fields["Title"].Value).Trim(); } }

        public string Subtitle 
        { 
            get
            { 
                // Blank or whitespace-only subtitles become null, which IsVisibleSubtitle turns
                // into false; any other value is trimmed, e.g. "  Intro " gives "Intro".
                var temp = (string)Item.Fields["Subtitle"].Value;
                if(!string.IsNullOrWhiteSpace(temp))
                {
                    return temp.Trim();
                }
                return null; 
            } 
        }

        public bool IsVisibleSubtitle
        {
            get
            {
                if(Subtitle == null)
                    return false;
                return true;
            }
        }

        public bool IsVisiblePhoto
        {
            get
            {
                var temp = (string)Item.Fields["Photo"].Value;
                if (!string.IsNullOrWhiteSpace(temp))
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsVisibleDescription
        {
            get
            {
                var temp = (string)Item.Fields["Description"].Value;
                if (!string.IsNullOrWhiteSpace(temp))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reloads the same record by ID to pick up stored changes; does nothing when no record was
        /// loaded.
        /// </summary>
        public override void UpdateData()
        {
            if (Item == null)
            {
                return;
            }
            
            Item = DataManager.GetItem(Item.ID, collectionNames["collectionName"]);
        }

        protected override void TapAction()
        {
            // The anonymous object's property names match the profile page constructor's
            // parameters: id, collectionName and expertsCollectionNames.
            ShowViewModel<CatalogItemProfilePageViewModel>(new {id = Item.ID, collectionName = (string)collectionNames["collectionName"], expertsCollectionNames = (string)collectionNames["expertsCollectionNames"]});
        }
    }
}
