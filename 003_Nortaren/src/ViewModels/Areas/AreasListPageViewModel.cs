/*
 * Lists the sub-areas whose ParentId matches a given area id within one collection.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ViewModels.Areas
{
    public class AreasListPageViewModel : AreaListPageViewModelBase
    {
        private long parentId;


        public long ParentId
        {
            get
            {
                return parentId;
            }
            set
            {
                // Reloads only when the id actually changes. Init with id 0, the field's default,
                // therefore does not trigger UpdateData from here.
                if (value != parentId)
                {
                    parentId = value;
                    UpdateData();
                }
            }
        }

        public override string Title
        {
            get
            {
                return LocalizationStrings.AreasListPageViewModelTitle;
            }
        }

        public void Init(long id, string collectionName)
        {
            // The collection is set up before ParentId, whose setter may reload using
            // CollectionName.
            Init(collectionName);
            ParentId = id; 
        }

        protected override IEnumerable<BusinessEntityBase> GetItems()
        {
            return DataManager.GetItemsWhere("ParentId", ParentId, CollectionName);
        }
    }
}
