/*
 * Wraps one appointment entity for a list row, resolving its initiator, participant and area into
 * child view models when initialised. Status is derived on every read from three things: the
 * stored status string, whether the current user is the initiator, and the appointment's end time.
 * StatusColor maps that derived state to a colour. SetAccepted and SetDeclined write a status
 * string back, save the entity and raise a change notification for Status.
 */
using System;
using System.Globalization;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Areas;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Experts;

namespace Nortaren.ViewModels.Appointments
{
    public class AppointmentInfoViewModel : ListItemViewModel<BusinessEntityBase>
    {
        /// <summary>
        /// Declaration order matters because the list page sorts by this enum, so Approved items
        /// come first and Passed items last.
        /// </summary>
        public enum State
        {
            Approved,
            Incoming,
            Outgoing,
            Declined,
            Passed
        }

        /// <summary>
        /// Stored status strings. StateNew maps to Incoming or Outgoing and StateCanceled maps to
        /// Declined; any other value, StateApproved included, is judged by end time.
        /// </summary>
        public const string StateApproved = "approved";
        public const string StateNew = "AwaitConfirmation";
        public const string StateCanceled = "Finished";
        /// <summary>
        /// Set by Init: true when the current user's id and collection match the initiator's, and
        /// also true for an unsaved appointment with ID 0.
        /// </summary>
        private bool isMeInitiator;

        public AppointmentInfoViewModel()
        {
            
        }

		public AppointmentInfoViewModel(BusinessEntityBase appointmentItem)
        {
            Init(appointmentItem);
        }

        /// <summary>
        /// A null item leaves the model uninitialised. An ID of 0 marks a new appointment: the
        /// current user becomes initiator and ParticipantInfo and AreaInfo stay null. Otherwise
        /// field values are cast directly, so a missing key or a value of another type throws.
        /// </summary>
        public void Init(BusinessEntityBase appointmentItem)
        {
            if (appointmentItem == null)
            {
                return;
            }
            Item = appointmentItem;

            if (appointmentItem.ID == 0)
            {
                var me = DataManager.GetItem(AuthenticationManager.CurrentUserId, AuthenticationManager.CurrentUserCollectionName);
                InitiatorInfo = new ExpertInfoViewModel(me);
                isMeInitiator = true;
                return;
            }

            var initiator = DataManager.GetItem((long)appointmentItem.Fields["InitiatorParticipantId"].Value, (string) appointmentItem.Fields["InitiatorParticipantCollection"].Value);
            InitiatorInfo = new ExpertInfoViewModel(initiator);
            isMeInitiator = AuthenticationManager.CurrentUserId == InitiatorInfo.Item.ID && AuthenticationManager.CurrentUserCollectionName == InitiatorInfo.Item.CollectionName;
            
            var participant = DataManager.GetItem((long)appointmentItem.Fields["ParticipantId"].Value, (string)appointmentItem.Fields["ParticipantCollection"].Value);
            ParticipantInfo = new ExpertInfoViewModel(participant);
            
            var area = DataManager.GetItem((long)appointmentItem.Fields["AreaId"].Value, "Areas");
            AreaInfo = new AreaInfoViewModel(area);
        }        

        public ExpertInfoViewModel InitiatorInfo
        {
            get;
            set;
        }

        public ExpertInfoViewModel ParticipantInfo
        {
            get;
            set;
        }

        public AreaInfoViewModel AreaInfo
        {
            get;
            set;
        }

        public State Status
        {
            get
            {
                var status = (string)Item.Fields["Status"].Value;
                if (status == StateCanceled)
                {
                    return State.Declined;
                }

                if (status == StateNew)
                {
                    if (!isMeInitiator)
                    {
                        return State.Incoming;
                    }

                    return State.Outgoing;
                }

                // Example: a non-new, non-finished status with start 14:00 and duration 90 gives
                // an end of 15:30. Read at 16:00 it is Passed; read at 15:00 it is Approved. The
                // comparison uses local DateTime.Now.
                var endTime = ((DateTime)Item.Fields["StartDateTime"].Value).AddMinutes((int)Item.Fields["Duration"].Value);
                if (endTime < DateTime.Now)
                {
                    return State.Passed;
                }

                return State.Approved;
            }
        }

        public string AppointmentTimeString
        {
            get
            {
                // Formats with the app's selected language rather than the thread culture; in
                // en-US this gives for instance "March 5 @ 2:30 PM".
                var culture = new CultureInfo(SettingManager.SelectedLanguage);
                var appointmentTime = (DateTime)Item.Fields["StartDateTime"].Value;
                return string.Format(culture, "{0:m} @ {0:t}", appointmentTime);
            }
        }

        public string StatusColor
        {
            get
            {
                string statusColor;
                // Incoming and Outgoing share a colour; the default branch is reached only by a
                // State value outside the five named ones.
                switch (Status)
                {
                    case State.Approved:
                        statusColor = "#0071cc";
                        break;
                    case State.Declined:
                        statusColor = "#ff0000";
                        break;
                    case State.Outgoing:
                        statusColor = "#f7aa2e";
                        break;
                    case State.Incoming:
                        statusColor = "#f7aa2e";
                        break;
                    case State.Passed:
                        statusColor = "#8f44a8";
                        break;
                    default:
                        throw new Exception("Default Status is not acceptable");
                }
                return statusColor;
            }
        }

        /// <summary>
        /// The other party from the current user's side; for a new ID 0 appointment this is
        /// ParticipantInfo, which Init left null.
        /// </summary>
        public ExpertInfoViewModel NotMe
        {
            get
            {
                if (!isMeInitiator)
                {
                    return InitiatorInfo;
                }

                return ParticipantInfo;
            }
        }

        public DateTime StartDateTime
        {
            get
            {
                // Only relabels the stored value as local time without converting it; the setter
                // stores whatever value it is given.
                return DateTime.SpecifyKind((DateTime)Item.Fields["StartDateTime"].Value, DateTimeKind.Local);
            }
            set { Item.Fields["StartDateTime"].Value = value; }
        }
        
        public int Duration
        {
            get { return (int)Item.Fields["Duration"].Value; }
            set { Item.Fields["Duration"].Value = value; }
        }

        public void SetAccepted()
        {
            // The save runs on the calling thread; only the property-change notification is
            // marshalled to the main thread.
            Item.Fields["Status"].Value = StateApproved;
            DataManager.SaveSystemItem(Item, "Appointments");
            InvokeOnMainThread(() => RaisePropertyChanged(() => Status));
        }

        public void SetDeclined()
        {            
            Item.Fields["Status"].Value = StateCanceled;
            DataManager.SaveSystemItem(Item, "Appointments");
            InvokeOnMainThread(() => RaisePropertyChanged(() => Status));
        }

        protected override void TapAction()
        {            
            // Navigates by ID, which is 0 for an appointment that was never saved.
            ShowViewModel<AppointmentProfilePageViewModel>(new { AppointmentId = Item.ID });
        }
    }
}
