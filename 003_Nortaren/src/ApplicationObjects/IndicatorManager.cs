/*
 * Recomputes badge counts whenever the data behind them changes. The constructor subscribes to
 * favourite, appointment, message, update and login/logout events; each handler recounts only what
 * its event touches, while logins, logouts and finished updates recount everything through
 * UpdateAll. Counts are taken from DataManager items on the thread that raised the source event
 * and then published on the main thread: IndicatorStateChanged carries totals, and
 * IndicatorStateDictChanged carries favourites per Type. Listeners get absolute counts each time,
 * not increments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Appointments;
using Nortaren.ViewModels.Chat.DAL;

namespace Nortaren.ApplicationObjects
{
    /// <summary>
    /// Counts what the menu badges show: the favourites of each collection (also per "Type" of item),
    /// the unread chat messages ("Messages") and the appointment requests that wait for the user's answer ("Appointments").
    /// </summary>
    public class IndicatorManager : MvxNavigatingObject, IIndicatorManager
    {
        public const string MessagesIndicatorName = "Messages";
        private const string TypeFieldName = "Type";

        public event EventHandler<IndicatorStateChangedEventArgs> IndicatorStateChanged;
        public event EventHandler<IndicatorStateDictChangedEventArgs> IndicatorStateDictChanged;

        /// <summary>
        /// IFavoritesManagerClient must already be registered with Mvx before this runs. Nothing
        /// here unsubscribes from the events, so the instance keeps receiving them for as long as
        /// their sources live.
        /// </summary>
        public IndicatorManager ()
        {
            var favoritesManager = Mvx.Resolve<IFavoritesManagerClient> ();
            // A favourite change recounts only the collection named in the event, not every
            // collection.
            favoritesManager.FaveStateChanged += (s, e) => UpdateFavoritesIndicator (e.InternalCollectionName);
            favoritesManager.NotEventFaveStateChanged += (s, e) => UpdateFavoritesIndicator (e.InternalCollectionName);

            AppointmentsManager.AppointmentsUpdated += (s, e) => UpdateAppointmentsIndicator ();
            UpdateManager.UpdateConferenceFinished += (s, e) => UpdateAll ();
            AuthenticationManager.Instance.LoginCompleted += e => UpdateAll ();
            AuthenticationManager.Instance.LogoutCompleted += e => UpdateAll ();
            MessagesDao.MessagesUpdated += (s, e) => UpdateMessagesIndicator ();
            MessageProcessingQueueLogic.MessageProcessed += (s, e) => UpdateMessagesIndicator ();
        }

        private void UpdateAll ()
        {
            if (EntitiesManager.CurrentConference != null)
            {
                // The names are copied into a list before any recount; with no current conference,
                // only the message and appointment badges are updated.
                foreach (var collectionName in EntitiesManager.CurrentConference.Entities.Select (o => o.InternalName).ToList ())
                {
                    UpdateFavoritesIndicator (collectionName);
                }
            }

            UpdateMessagesIndicator ();
            UpdateAppointmentsIndicator ();
        }

        private void UpdateFavoritesIndicator (string internalCollectionName)
        {
            var favorites = DataManager.GetFavorites (internalCollectionName).ToList ();
            // The total is raised before the per-Type counts, so a listener sees the total even
            // when the collection has no Type field.
            RaiseIndicatorStateChanged (internalCollectionName, favorites.Count);

            var items = DataManager.GetItems (internalCollectionName).Where (o => o.Fields.Contains (TypeFieldName)).ToList ();
            // When no item has a Type field, no dictionary event is raised at all.
            if (items.Count == 0)
            {
                return;
            }

            var favoriteIds = new HashSet<long> (favorites.Select (o => o.ID));
            // Items A and B of Type "Talk" and item C with a null Type, where B and C are
            // favourites, give {"Talk": 1, "": 1}; a Type with no favourites still appears, with
            // 0.
            IDictionary<string, int> indicatorDict = items
                .GroupBy (o => o.GetValue<string> (TypeFieldName) ?? string.Empty)
                .ToDictionary (g => g.Key, g => g.Count (o => favoriteIds.Contains (o.ID)));
            RaiseIndicatorStateDictChanged (internalCollectionName, indicatorDict);
        }

        private void UpdateMessagesIndicator ()
        {
            var unread = 0;
            if (AuthenticationManager.IsUserAuthenticated)
            {
                // A message counts when its IsRead is 0, its ConferenceName is the current
                // conference and its recipient is the current user. A message without an IsRead
                // field also reads as 0, so it counts as unread.
                unread = DataManager.GetSystemItems (MessagesIndicatorName).Count (o =>
                    o.GetValueOrDefault<int> ("IsRead") == 0 &&
                    o.GetValueOrDefault<string> ("ConferenceName") == SettingManager.CurrentConferenceInternalName &&
                    AuthenticationManager.CheckUserIsCurrent (o.GetValueOrDefault<long> ("RecipientId"), o.GetValueOrDefault<string> ("RecipientCollection")));
            }

            // Signed-out users always get 0, so their badge is cleared rather than left stale.
            RaiseIndicatorStateChanged (MessagesIndicatorName, unread);
        }

        private void UpdateAppointmentsIndicator ()
        {
            var waiting = 0;
            if (AuthenticationManager.IsUserAuthenticated)
            {
                // Counts the requests in the new state that the current user did not start, which
                // are the ones waiting for this user's answer.
                waiting = DataManager.GetSystemItems (AppointmentsManager.CollectionName).Count (o =>
                    o.GetValueOrDefault<string> ("Status") == AppointmentInfoViewModel.StateNew &&
                    !AuthenticationManager.CheckUserIsCurrent (o.GetValueOrDefault<long> ("InitiatorParticipantId"), o.GetValueOrDefault<string> ("InitiatorParticipantCollection")));
            }

            RaiseIndicatorStateChanged (AppointmentsManager.CollectionName, waiting);
        }

        private void RaiseIndicatorStateChanged (string internalCollectionName, int indicatorValue)
        {
            // The count is captured now and the handlers run later on the main thread, so a
            // listener may receive it after a newer count has already been computed.
            InvokeOnMainThread (() =>
            {
                var handler = IndicatorStateChanged;
                if (handler != null)
                {
                    handler (this, new IndicatorStateChangedEventArgs (internalCollectionName, indicatorValue));
                }
            });
        }

        private void RaiseIndicatorStateDictChanged (string internalCollectionName, IDictionary<string, int> indicatorDict)
        {
            InvokeOnMainThread (() =>
            {
                var handler = IndicatorStateDictChanged;
                if (handler != null)
                {
                    handler (this, new IndicatorStateDictChangedEventArgs (internalCollectionName, indicatorDict));
                }
            });
        }
    }
}
