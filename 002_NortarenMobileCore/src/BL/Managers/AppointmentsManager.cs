/*
 * Keeps a local copy of the signed-in user's appointments in step with a remote service, and
 * passes appointment actions on to that service. A background loop, started on the thread pool,
 * fetches the appointment list. It turns each item into a generic business entity shaped by the
 * system manifest for the "Appointments" collection, replaces the stored collection and raises a
 * static event. Every remote call first checks that the user is authenticated and throws
 * ArgumentException if not. The loop ends once the user is no longer authenticated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenbedex.ZenbedexOperations;
using Zenbedex.ZenbedexOperations.Entities;
using QuaroLin.Nortaren.DataManifest;
using QuaroLin.CMS.Nortaren.MobileService.V2.Classes;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.SAL;


namespace Nortaren.Mobile.Core.BL.Managers
{
    public class AppointmentsManager
    {
        public const string CollectionName = "Appointments";

        /// <summary>
        /// Starts as an empty delegate, so raising it with no subscribers does not throw.
        /// </summary>
        public static event EventHandler AppointmentsUpdated = delegate { };

        /// <summary>
        /// Read from EntitiesManager on every access rather than kept in a field.
        /// </summary>
        public static EntityManifest AppointmentsManifast
        {
            get
            {
                return EntitiesManager.SystemEntities[CollectionName];
            }
        }

        public static BusinessEntityBase GetBuisinessEntytyFromAppointment(Appointment a)
        {
            // The manifest defines the entity's fields, so each field name written below has to
            // exist in it.
            var res = new BusinessEntityBase(AppointmentsManifast);

            res.ID = a.Id;

            res.Fields["StartDateTime"].Value = a.StartDateTime;
            res.Fields["Description"].Value = a.Description;
            res.Fields["InitiatorParticipantId"].Value = a.InitiatorParticipantId;
            res.Fields["InitiatorParticipantCollection"].Value = a.InitiatorCollectionName;
            res.Fields["ParticipantId"].Value = a.ParticipantId;
            res.Fields["ParticipantCollection"].Value = a.ParticipantCollectionName;
            res.Fields["Duration"].Value = a.Duration;
            res.Fields["AreaId"].Value = a.AreaId;
            res.Fields["Status"].Value = a.Status;

            return res;
        }

        public static void InitAppointmentsSync()
        {
            // Returns at once; the sync loop runs on a pool thread, not the caller's.
            ThreadPool.QueueUserWorkItem((object _) => { SyncRoutine(); });
        }

        private static async Task<ServiceResponse> GetAppontments()
        {
            if (!AuthenticationManager.IsUserAuthenticated) { throw new ArgumentException("User not authenticated"); }

            var client = new ServiceClient();
            return await client.GetAppointments();
        }

        public static async Task UpdateAppointments()
        {
            var res = await GetAppontments();

            if (res.Success)
            {
                // Assumes the result holds a List of Appointment under the collection name; any
                // other type makes the cast throw, which SyncRoutine catches.
                var appointments = (List<Appointment>)res.Result[CollectionName];
                AppointmentsManager.SaveAppointments(appointments);
                // Raised only after the save finishes, so handlers that read the store see the new
                // list; the sender is null.
                AppointmentsUpdated(null, EventArgs.Empty);
            }
        }

        public static void SaveAppointments(List<Appointment> appointments)
        {
            // Clearing before saving makes the store mirror the latest server list, so
            // appointments gone from the server also vanish locally.
            DataManager.ClearSystemItems(CollectionName);
            DataManager.SaveSystemItems(appointments.Select((Appointment a) => { return GetBuisinessEntytyFromAppointment(a); }), CollectionName, true);
        }

        async static void SyncRoutine()
        {
            // Authentication is checked once per pass, so signing out stops the loop after the
            // current wait.
            while (AuthenticationManager.IsUserAuthenticated)
            {
                try
                {
                    await AppointmentsManager.UpdateAppointments();
                }
                catch (Exception ex)
                {
                    // Failures, including the not-authenticated exception and a failed cast, are
                    // only logged, and the loop carries on.
                    System.Console.WriteLine(ex);
                }

                // 5 × 60 × 1000 = 300000 ms, so one pass runs every five minutes; Thread.Sleep
                // blocks the thread the loop resumed on.
                Thread.Sleep(5 * 60 * 1000);
            }
        }

        /// <summary>
        /// Получение списка доступных слотов времени
        /// </summary>
        public static async Task<ServiceResponse> GetAvailableAreas(DateTime date, long participantId, string participantCollection)
        {
            if (!AuthenticationManager.IsUserAuthenticated) { throw new ArgumentException("User not authenticated"); }

            var client = new ServiceClient();

            return await client.GetAvailableAreas(date, participantId, participantCollection);
        }

        /// <summary>
        /// Создание новой заявки на прием
        /// </summary>
        public static async Task<ServiceResponse> MakeAppointment(long participantId, string participantCollection, string description,
            DateTime startDateTime, int duration, long areaId)
        {
            if (!AuthenticationManager.IsUserAuthenticated) { throw new ArgumentException("User not authenticated"); }

            var client = new ServiceClient();

            // A null description goes to the service as an empty string.
            return await client.MakeAppointment(participantId, participantCollection, description ?? "", startDateTime, duration, areaId);
        }

        /// <summary>
        /// Выполнить действие над заявкой на прием (подтвердить)
        /// </summary>
        public static async Task<ServiceResponse> AcceptAppointment(long appointmentId)
        {
            // This action and the ones after it return the service response unchanged and do not
            // refresh the local list, which catches up on the next sync pass.
            if (!AuthenticationManager.IsUserAuthenticated) { throw new ArgumentException("User not authenticated"); }

            var client = new ServiceClient();

            return await client.AcceptAppointment(appointmentId);
        }

        /// <summary>
        /// Выполнить действие над заявкой на прием (отказаться)
        /// </summary>
        public static async Task<ServiceResponse> DeclineAppointment(long appointmentId)
        {
            if (!AuthenticationManager.IsUserAuthenticated) { throw new ArgumentException("User not authenticated"); }

            var client = new ServiceClient();

            return await client.DeclineAppointment(appointmentId);
        }

        /// <summary>
        /// Отменить заявку
        /// </summary>
        public static async Task<ServiceResponse> CancelAppointment(long appointmentId)
        {
            if (!AuthenticationManager.IsUserAuthenticated) { throw new ArgumentException("User not authenticated"); }

            var client = new ServiceClient();

            return await client.CancelAppointment(appointmentId);
        }
    }
}
