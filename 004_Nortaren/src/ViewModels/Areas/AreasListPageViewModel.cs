/*
 * Shows the child areas of one parent as an AreaListViewModel, and changing ParentId rebuilds that
 * list at once.
 */
using Nortaren.Mobile.Core.BL.Contracts;
using System.Collections.Generic;

namespace Nortaren.ViewModels.Areas
{
    public class AreasListPageViewModel : BasePageViewModel
    {
        private long parentId;
        private Dictionary<string, string> CollectionNames;

        public AreasListPageViewModel(long id, string collectionName, string eventsCollectionName)
        {
            // CollectionNames is filled before ParentId is set, because the setter calls
            // UpdateData, which passes this map to the new list.
            CollectionNames = new Dictionary<string, string>();
            CollectionNames.Add("collectionName", collectionName);
            CollectionNames.Add("eventsCollectionName", eventsCollectionName);

            ParentId = id;
        }

        public long ParentId
        {
            get { return parentId; }

            set
            {
                // Setting the current value is ignored. Since the field starts at 0, constructing
                // with id 0 builds no list until UpdateData is called.
                if (value == parentId)
                {
                    return;
                }

                parentId = value;

                UpdateData();
            }
        }

        public override string Title
        {
            get { return LocalizationStrings.AreasListPageViewModelTitle; }
        }

        public AreaListViewModel AreaList { get; set; }

        public override void UpdateData()
        {
            base.UpdateData();
            AreaList = new AreaListViewModel(ParentId, CollectionNames);
            RaisePropertyChanged(() => AreaList);
        }
    }
}
