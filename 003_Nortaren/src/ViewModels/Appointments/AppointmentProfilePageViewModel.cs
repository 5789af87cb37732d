/*
 * A view model for one appointment page, in two modes chosen by Init. With an AppointmentId it
 * shows a stored appointment and offers accept, decline or cancel according to its status.
 * Otherwise UpdateData builds an unsaved entity (ID 0) for the participant. In that mode the user
 * picks a conference day through SetDate, which loads the free start times and their room ids from
 * the server. The user then picks a start through SetTime, a room through the area chooser, and
 * sends. Every server action goes through RunAppointmentAction, which shows the outcome and closes
 * the page on success. availableAreas is the shared source for the time picker, the room chooser
 * and the room check in SetTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Helpers;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Experts;
using QuaroLin.CMS.Nortaren.MobileService.V2.Classes;

namespace Nortaren.ViewModels.Appointments
{
    /// <summary>
    /// One appointment: an existing one (AppointmentId), which the user accepts, declines or cancels, or a new one
    /// with a participant (participantId, collectionName), for which the user picks a day of the conference, a free
    /// time and a free room and sends the invitation. GetAvailableAreas answers, for a day, the free start times
    /// with the ids of the rooms free at each ("AvailableAreas": start time → space-separated area ids).
    /// </summary>
    public class AppointmentProfilePageViewModel : BasePageViewModel
    {
        public const int DefaultDuration = 30;
        private const string AvailableAreasKey = "AvailableAreas";

        private long appointmentId;
        private long participantId;
        private string participantCollection;
        /// <summary>
        /// Keys are free start times of the loaded day. Values are space-separated area ids of the
        /// rooms free at that start. The dictionary is replaced as a whole on each load.
        /// </summary>
        private Dictionary<DateTime, string> availableAreas = new Dictionary<DateTime, string>();
        private DateTime selectedDate;

        /// <summary>
        /// Called by the navigation framework with the request parameters before UpdateData. An
        /// AppointmentId of 0 means a new appointment.
        /// </summary>
        public void Init(long AppointmentId, long participantId, string collectionName)
        {
            this.appointmentId = AppointmentId;
            this.participantId = participantId;
            this.participantCollection = collectionName;
        }

        #region Properties

        public override string Title
        {
            get { return LocalizationStrings.AppointmentProfileTitle; }
        }

        public AppointmentInfoViewModel Appointment { get; private set; }

        public bool IsNew
        {
            // Only the entity built in UpdateData for a new appointment has ID 0, since stored
            // appointments come with their server ID.
            get { return Appointment != null && Appointment.Item.ID == 0; }
        }

        public bool IsAcceptVisible
        {
            get { return !IsNew && Appointment != null && Appointment.Status == AppointmentInfoViewModel.State.Incoming; }
        }

        public bool IsCancelVisible
        {
            get { return !IsNew && Appointment != null && (Appointment.Status == AppointmentInfoViewModel.State.Outgoing || Appointment.Status == AppointmentInfoViewModel.State.Approved); }
        }

        public string Description
        {
            get { return Appointment == null ? null : (string)Appointment.Item.Fields["Description"].Value; }
            // Writes straight into the entity's field. This needs Appointment to be set, which
            // happens once UpdateData has run.
            set { Appointment.Item.Fields["Description"].Value = value; }
        }

        /// <summary>
        /// For a stored appointment this holds only its own day. For a new one it holds the
        /// conference days from today on.
        /// </summary>
        public List<DateTime> AvalibleDates { get; private set; }

        /// <summary>
        /// Free start times of the selected day: hour → minutes (what the time picker shows).
        /// </summary>
        public Dictionary<int, List<int>> AvalibleTimes
        {
            get
            {
                if (availableAreas.Count == 0)
                {
                    return null;
                }

                // Groups the sorted start times by hour. For example, 10:00, 10:30 and 11:15 give
                // {10: [0, 30], 11: [15]}.
                return availableAreas.Keys.OrderBy(o => o).GroupBy(o => o.Hour).ToDictionary(g => g.Key, g => g.Select(o => o.Minute).ToList());
            }
        }

        public DateTime SelectedDate
        {
            get { return selectedDate; }
            // Also moves the appointment's StartDateTime, so Appointment must not be null when
            // this is set.
            private set
            {
                selectedDate = value;
                Appointment.StartDateTime = value;
                RaisePropertyChanged(() => SelectedDate);
            }
        }

        public TimeSpan SelectedInterval
        {
            // Falls back to 30 minutes before any appointment exists.
            get { return Appointment == null ? TimeSpan.FromMinutes(DefaultDuration) : TimeSpan.FromMinutes(Appointment.Duration); }
        }

        #endregion

        #region Commands

        public ICommand SelectAreaCommand
        {
            get
            {
                return new MvxCommand(() =>
                    {
                        string areaIds;
                        // Room ids are looked up by the exact selected start time. This works
                        // because SelectedDate is always set to a key of availableAreas or to a
                        // day with no keys at all.
                        if (!availableAreas.TryGetValue(SelectedDate, out areaIds) || string.IsNullOrWhiteSpace(areaIds))
                        {
                            ShowMessage(LocalizationStrings.AppointmentRoomsUnavailable);
                            return;
                        }

                        // Runs when the chooser returns a room. It stores the room id in the
                        // AreaId field that SendCommand reads and keeps the room for display.
                        Action<AreaChooserListItemViewModel> callback = area =>
                            {
                                Appointment.Item.Fields["AreaId"].Value = area.Item.ID;
                                Appointment.AreaInfo = area;
                                RaisePropertyChanged(() => Appointment);
                            };
                        // The id string and the callback are handed over as keys from
                        // NavigationServiceExtender.PutObject rather than as navigation
                        // parameters.
                        ShowViewModel<AppointmentsAreaChooserViewModel>(new
                            {
                                idsGuid = NavigationServiceExtender.PutObject(areaIds),
                                callbackGuid = NavigationServiceExtender.PutObject(callback)
                            });
                    });
            }
        }

        public ICommand SendCommand
        {
            get
            {
                return new MvxCommand(async () =>
                    {
                        // AreaInfo is cleared whenever the day or start time changes to one where
                        // the room is not free, so this check also rejects a room that is out of
                        // date.
                        if (Appointment.AreaInfo == null)
                        {
                            ShowMessage(LocalizationStrings.AppointmentSelectMeetingPlace);
                            return;
                        }

                        await RunAppointmentAction(
                            () => AppointmentsManager.MakeAppointment(participantId, participantCollection, Description, SelectedDate,
                                                                      Appointment.Duration, (long)Appointment.Item.Fields["AreaId"].Value),
                            LocalizationStrings.AppointmentCreate, LocalizationStrings.AppointmentCreateSuccess, LocalizationStrings.AppointmentCreateFailure,
                            () => Task.Run(() => AppointmentsManager.UpdateAppointments()));
                    });
            }
        }

        public ICommand AcceptCommand
        {
            get
            {
                return new MvxCommand(() => ShowPrompt(LocalizationStrings.AppointmentShureText, async ok =>
                    {
                        if (ok)
                        {
                            await RunAppointmentAction(() => AppointmentsManager.AcceptAppointment(Appointment.Item.ID),
                                LocalizationStrings.AppointmentAccept, LocalizationStrings.AppointmentAcceptSuccess, LocalizationStrings.AppointmentAcceptFailure, Appointment.SetAccepted);
                        }
                    }));
            }
        }

        public ICommand DeclineCommand
        {
            get
            {
                return new MvxCommand(() => ShowPrompt(LocalizationStrings.AppointmentShureText, async ok =>
                    {
                        if (ok)
                        {
                            await RunAppointmentAction(() => AppointmentsManager.DeclineAppointment(Appointment.Item.ID),
                                LocalizationStrings.AppointmentDecline, LocalizationStrings.AppointmentDeclineSuccess, LocalizationStrings.AppointmentDeclineFailure, Appointment.SetDeclined);
                        }
                    }));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new MvxCommand(() => ShowPrompt(LocalizationStrings.AppointmentShureText, async ok =>
                    {
                        if (ok)
                        {
                            await RunAppointmentAction(() => AppointmentsManager.CancelAppointment(Appointment.Item.ID),
                                LocalizationStrings.AppointmentCancel, LocalizationStrings.AppointmentCancelSuccess, LocalizationStrings.AppointmentCancelFailure, Appointment.SetDeclined);
                        }
                    }));
            }
        }

        #endregion

        #region Methods

        public override async void UpdateData()
        {
            if (appointmentId != 0)
            {
                // The appointment is read from the locally stored system items. If it is missing,
                // the page is closed straight away.
                var item = DataManager.GetSystemItem(appointmentId, AppointmentsManager.CollectionName);
                if (item == null)
                {
                    Close(this);
                    return;
                }

                Appointment = new AppointmentInfoViewModel(item);
                AvalibleDates = new List<DateTime> { Appointment.StartDateTime.Date };
                // The backing field is set rather than the property so that StartDateTime is not
                // written back to the entity.
                selectedDate = Appointment.StartDateTime;
                RaiseAllPropertiesChanged();
                return;
            }

            if (Appointment == null)
            {
                // The entity is created only on the first call. Later calls end at the else branch
                // below.
                var item = new BusinessEntityBase(AppointmentsManager.AppointmentsManifast);
                item.Fields["ParticipantId"].Value = participantId;
                item.Fields["ParticipantCollection"].Value = participantCollection;
                item.Fields["InitiatorParticipantId"].Value = AuthenticationManager.CurrentUserId;
                item.Fields["InitiatorParticipantCollection"].Value = AuthenticationManager.CurrentUserCollectionName;
                item.Fields["StartDateTime"].Value = DateTime.Today;
                item.Fields["Duration"].Value = DefaultDuration;
                item.Fields["Status"].Value = AppointmentInfoViewModel.StateNew;

                Appointment = new AppointmentInfoViewModel(item);
                Appointment.ParticipantInfo = new ExpertInfoViewModel(DataManager.GetItem(participantId, participantCollection));
            }
            else
            {
                // The form comes back (from the room chooser): what the user has chosen stays.
                return;
            }

            var conference = EntitiesManager.CurrentConference;
            AvalibleDates = new List<DateTime>();
            if (conference != null)
            {
                // Lists every conference day that is not in the past. For example, a conference
                // running from the 3rd to the 5th, opened on the 4th, offers the 4th and the 5th.
                for (var day = conference.StartDate.Date; day <= conference.EndDate.Date; day = day.AddDays(1))
                {
                    if (day >= DateTime.Today)
                    {
                        AvalibleDates.Add(day);
                    }
                }
            }

            RaiseAllPropertiesChanged();
            if (AvalibleDates.Count > 0)
            {
                // On the first load selectedDate is still default(DateTime), which is never in the
                // list, so the first available day is loaded.
                await LoadAvailableAreas(AvalibleDates.Contains(SelectedDate.Date) ? SelectedDate.Date : AvalibleDates[0]);
            }
        }

        public async void SetDate(DateTime date)
        {
            // A stored appointment has its time fixed, so date and time changes are ignored for
            // it.
            if (!IsNew)
            {
                return;
            }

            await LoadAvailableAreas(date.Date);
        }

        public void SetTime(DateTime start, int durationMinutes)
        {
            if (!IsNew)
            {
                return;
            }

            Appointment.Duration = durationMinutes;
            SelectedDate = start;

            string areaIds;
            // A chosen room is kept only if its id is among the rooms free at the new start. For
            // example, with room 7 chosen and "3 5" free at 11:00, moving to 11:00 clears the
            // room.
            if (Appointment.AreaInfo != null &&
                (!availableAreas.TryGetValue(start, out areaIds) || !ManyToManyHelper.ParseIdsString(areaIds).Contains(Appointment.AreaInfo.Item.ID)))
            {
                Appointment.AreaInfo = null;
            }

            RaisePropertyChanged(() => SelectedInterval);
            RaisePropertyChanged(() => Appointment);
        }

        private async Task LoadAvailableAreas(DateTime date)
        {
            IsLoading = true;
            var areas = new Dictionary<DateTime, string>();
            try
            {
                var response = await AppointmentsManager.GetAvailableAreas(date, participantId, participantCollection);
                // A failed response, a missing key, or a value that is not Dictionary<DateTime,
                // string> (an InvalidCastException caught below) all leave the empty dictionary
                // and report an error.
                if (response.Success && response.Result.ContainsKey(AvailableAreasKey))
                {
                    areas = (Dictionary<DateTime, string>)response.Result[AvailableAreasKey];
                }
                else
                {
                    ReportError(LocalizationStrings.AppointmentGetAvailableRooms, LocalizationStrings.AppointmentGetAvailableRoomsFailure);
                }
            }
            catch (Exception)
            {
                ReportError(LocalizationStrings.AppointmentGetAvailableRooms, LocalizationStrings.AppointmentGetAvailableRoomsFailure);
            }

            // These steps run after a failure as well. The room is always cleared, and the
            // earliest free start becomes selected; if there are none, midnight of the requested
            // day is selected.
            availableAreas = areas;
            Appointment.AreaInfo = null;
            SelectedDate = areas.Count > 0 ? areas.Keys.Min() : date;
            RaisePropertyChanged(() => AvalibleTimes);
            RaisePropertyChanged(() => Appointment);
            IsLoading = false;
        }

        /// <summary>
        /// Any exception from the action is treated as a failure. IsLoading is turned off before
        /// the result is reported. On success, onSuccess updates the local state, then the success
        /// message is shown and the page is closed.
        /// </summary>
        private async Task RunAppointmentAction(Func<Task<ServiceResponse>> action, string title, string success, string failure, Action onSuccess)
        {
            IsLoading = true;
            bool done;
            try
            {
                done = (await action()).Success;
            }
            catch (Exception)
            {
                done = false;
            }
            IsLoading = false;

            if (!done)
            {
                ReportError(title, failure);
                return;
            }

            if (onSuccess != null)
            {
                onSuccess();
            }
            ShowMessage(success);
            Close(this);
        }

        private void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(() => Appointment);
            RaisePropertyChanged(() => IsNew);
            RaisePropertyChanged(() => IsAcceptVisible);
            RaisePropertyChanged(() => IsCancelVisible);
            RaisePropertyChanged(() => Description);
            RaisePropertyChanged(() => AvalibleDates);
            RaisePropertyChanged(() => SelectedDate);
            RaisePropertyChanged(() => SelectedInterval);
        }

        #endregion
    }
}
