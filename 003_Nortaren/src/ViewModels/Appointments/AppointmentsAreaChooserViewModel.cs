/*
 * Shows a list of areas picked out by an id string and hands the chosen one back to the opening
 * page through a callback. Init must run first. It calls the two-argument base Init, which also
 * creates the list container, then takes the id string and the callback from
 * NavigationServiceExtender by their keys. GetItems loads the matching Areas, and
 * CreateItemViewModels wraps each one so that choosing it invokes the callback and then closes
 * this page.
 */
namespace Nortaren.ViewModels.Appointments
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Cirrious.MvvmCross.ViewModels;

    using Nortaren.Helpers;
    using Nortaren.Mobile.Core;
    using Nortaren.Mobile.Core.BL.Contracts;
    using Nortaren.Mobile.Core.DAL;
    using Nortaren.ViewModels.Areas;

    [NortarenMenuIgnore]
    public class AppointmentsAreaChooserViewModel : BaseFlatListPageViewModel<AreaListItemViewModel>
    {
        private Action<AreaChooserListItemViewModel> areaCallbackAction;

        private string areaIds;

        public AppointmentsAreaChooserViewModel()
        { 
        }

        public void Init(long idsGuid, long callbackGuid)
        {
            this.Init(string.Empty, string.Empty);

            this.areaIds = (string)NavigationServiceExtender.Get(idsGuid);

            this.areaCallbackAction = (Action<AreaChooserListItemViewModel>)NavigationServiceExtender.Get(callbackGuid);
        }

        protected override IEnumerable<BusinessEntityBase> GetItems()
        {
            // A null or empty id string gives an empty list, and no query is made.
            if (string.IsNullOrEmpty(this.areaIds))
            {
                return new List<BusinessEntityBase>();
            }

            return DataManager.GetItemsWithIdsString(this.areaIds, "Areas");
        }

        protected override IEnumerable<AreaListItemViewModel> CreateItemViewModels(IEnumerable<BusinessEntityBase> items)
        {
             // Each wrapper's action runs the stored callback before Close, so the caller has the
             // chosen area before this page goes away.
             return items.Select(o => new AreaChooserListItemViewModel(o, x =>
                {
                                         this.areaCallbackAction(x);
                                         this.Close(this);
                                     }));
        }
    }
}
