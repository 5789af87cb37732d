/*
 * Lists stored appointments and rebuilds the list whenever AppointmentsManager reports an update.
 * UpdateFromService starts the service refresh on a background task, and the update event it
 * raises triggers UpdateData, so the list refreshes asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nortaren.Localization;
using Nortaren.Mobile.Core;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ViewModels.Appointments
{
    public class AppointmentsListPageViewModel : BaseFlatListPageViewModel<AppointmentInfoViewModel>
    {
        /// <summary>
        /// Created and subscribed in Init; after that, every AppointmentsUpdated event calls
        /// UpdateData.
        /// </summary>
        private WeakEventHandler<EventArgs> updateAppointmentsFinishedHandler;

        public bool IsRefreshing
        {
            get;
            set;
        }

        public void Init()
        {
            Init("Appointments", LocalizationStrings.ListYourAppointments);
            updateAppointmentsFinishedHandler = new WeakEventHandler<EventArgs>((s, e) => UpdateData());
            AppointmentsManager.AppointmentsUpdated += updateAppointmentsFinishedHandler.Handler;
        }

        public void UpdateFromService()
        {
            Task.Run(() => AppointmentsManager.UpdateAppointments());
        }

        protected override IEnumerable<BusinessEntityBase> GetItems()
        {
            return DataManager.GetSystemItems("Appointments");
        }

        /// <summary>
        /// Sorts by derived Status in enum order, then by raw start time. E.g. an approved meeting
        /// next week comes before any incoming request, and two approved meetings are ordered by
        /// start.
        /// </summary>
        protected override IEnumerable<AppointmentInfoViewModel> CreateItemViewModels(IEnumerable<BusinessEntityBase> items)
        {
            return items.Select(appointment => new AppointmentInfoViewModel(appointment)).OrderBy(
                    o => o.Status).ThenBy(n => (DateTime)n.Item.Fields["StartDateTime"].Value);
        }
    }
}
