/*
 * Keeps one Android calendar event per conference and remembers its event id in a setting keyed by
 * the conference's internal name. Adding inserts an event into the first visible calendar through
 * the top activity's content resolver and stores the returned id. Deleting removes the event by
 * that id and clears the setting. A non-empty setting is what marks a conference as already in the
 * calendar, so add and delete each check it first.
 */
using System;
using System.Threading.Tasks;
using QuaroLin.Nortaren.DataManifest;
using Nortaren.Mobile.Core.BL.Managers;
using Android.Provider;
using Android.Content;
using Android.Database;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Nortaren.Localization;
using Nortaren.ApplicationObjects;

namespace Nortaren.ViewModels.ApplicationObjects
{
    public static class CalendarHelper
    {
        /// <summary>
        /// Setting keys are this prefix plus the conference's InternalName; the value is the
        /// calendar event row id.
        /// </summary>
        private const string CalendarSettingsPrefix = "CALENDAR_EVENT_";

        /// <summary>
        /// Inserts an event covering whole days and returns the new row's id, taken as the last
        /// segment of the inserted URI.
        /// </summary>
        private static string AddCalendarEvent(DateTime dateStart, DateTime dateEnd, string title, string description)
        {
            var begin = (long) 0;
            var end = (long) 0;

            var beginCalendar = Java.Util.Calendar.Instance;
            // Java months are zero-based, so a .NET month of 3 (March) becomes 2; the time is set
            // to midnight at the start of the day.
            beginCalendar.Set(dateStart.Year, dateStart.Month - 1, dateStart.Day, 0, 0, 0);
            begin = beginCalendar.TimeInMillis;

            var endCalendar = Java.Util.Calendar.Instance;
            // The end is the last second of the end day, 23:59:59, so a one-day conference spans
            // the full day.
            endCalendar.Set(dateEnd.Year, dateEnd.Month - 1, dateEnd.Day, 23, 59, 59);
            end = endCalendar.TimeInMillis;

            var topActivity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>();
            var activity = topActivity.Activity;
            var cr = activity.ContentResolver;
            var values = new ContentValues();
            // Both times are built in the device's default zone, which is also stored as the
            // event's time zone.
            var timeZone = Java.Util.TimeZone.Default;
            values.Put("dtstart", begin);
            values.Put("dtend", end);
            values.Put("eventTimezone", timeZone.ID);
            values.Put("title", title);
            // In the Android calendar contract availability 1 means free, so the event does not
            // show the time as busy.
            values.Put("availability", 1);
            values.Put("description", description);
            // Throws if no visible calendar exists; AddConferenceToCalendar catches it.
            values.Put("calendar_id", GetCalendarId(activity));
            var uri = cr.Insert(CalendarContract.Events.ContentUri, values);
            return uri.LastPathSegment;
        }

        private static void DeleteCalendarEvent(string id)
        {
            var topActivity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>();
            var activity = topActivity.Activity;
            var cr = activity.ContentResolver;
            Android.Net.Uri deleteUri = null;
            // Throws if the stored id is not a number; ids are stored from the inserted URI's last
            // segment.
            deleteUri = ContentUris.WithAppendedId(CalendarContract.Events.ContentUri, Int64.Parse(id));
            cr.Delete(deleteUri, null, null);
        }

        private static int GetCalendarId(Android.App.Activity activity)
        {
            var projection = new[] {"_id"};
            // Picks the visible calendar with the lowest _id.
            ICursor calCursor = activity.ManagedQuery(CalendarContract.Calendars.ContentUri,
                                                      projection,
                                                      "visible = 1",
                                                      null,
                                                      "_id ASC");
            if (calCursor.MoveToNext())
            {
                return (int) calCursor.GetLong(0);
            }
            // Caught in AddConferenceToCalendar, where any exception selects the missing-calendar
            // message.
            throw new Exception("Install calendar!!");
        }

        /// <summary>
        /// A conference counts as added when its setting holds a non-empty id; the body awaits
        /// nothing, so it completes synchronously.
        /// </summary>
        public static async Task<bool> IsConferenceInCalendar(ConferenceManifest conferenceManifest)
        {
            return
                !string.IsNullOrEmpty(
                    SettingManager.GetSetting<string>(CalendarSettingsPrefix + conferenceManifest.InternalName));
        }

        /// <summary>
        /// Does nothing when no id is stored.
        /// </summary>
        public static async Task DeleteConferenceFromCalendar(ConferenceManifest conferenceManifest)
        {
            if (await CalendarHelper.IsConferenceInCalendar(conferenceManifest))
            {
                var id = SettingManager.GetSetting<string>(CalendarSettingsPrefix + conferenceManifest.InternalName);
                DeleteCalendarEvent(id);
                // Clearing the setting lets the conference be added again later.
                SettingManager.SetSetting(CalendarSettingsPrefix + conferenceManifest.InternalName, null);
            }
        }

        /// <summary>
        /// Skips conferences already marked; failures are shown as a message instead of thrown.
        /// </summary>
        public static async Task AddConferenceToCalendar(ConferenceManifest conferenceManifest)
        {
            if (!await IsConferenceInCalendar(conferenceManifest))
            {
                string id = null;
                Exception ex = null;
                try
                {
                    // Swaps reversed dates so the event never ends before it starts, e.g. start on
                    // the 5th and end on the 3rd gives the 3rd to the 5th.
                    var forward = conferenceManifest.StartDate <= conferenceManifest.EndDate;
                    var startOfConference = forward ? conferenceManifest.StartDate : conferenceManifest.EndDate;
                    var endOfConference = forward ? conferenceManifest.EndDate : conferenceManifest.StartDate;
                    id = AddCalendarEvent(startOfConference, endOfConference, conferenceManifest.Title, conferenceManifest.Description);
                }
                catch(Exception ex2)
                {
                    ex = ex2;
                }
                // id stays null when insertion threw, or when the inserted URI had no last
                // segment.
                if(id == null)
                {
                    var msg = LocalizationStrings.Instance.CalendarAddError;
                    // An exception selects the calendar-missing text; a null id without an
                    // exception keeps the generic add-error text.
                    msg = ex == null ? msg : LocalizationStrings.Instance.CalendarAppMissed;
                    Mvx.Resolve<IMessageReporter>().ShowMessage(msg);
                }
                // Stored even when null, which leaves the conference unmarked so a later call
                // tries again.
                SettingManager.SetSetting(CalendarSettingsPrefix + conferenceManifest.InternalName, id);
            }
        }
    }
}
