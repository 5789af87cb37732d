using System;
using System.Linq;
using Android.App;
using Android.Content;
using Nortaren.Mobile.Core;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.DL.SQLite;

namespace Nortaren.Mobile.Droid.ServiceConsumers.Notifications
{
	/// <summary>
	/// Reminders of the favourite events: Update sets an alarm SettingManager.RemindBeforeTime before each
	/// favourite event of the current conference that is still to come, and cancels the alarms of all
	/// other events (all of them when notifications are switched off). The alarm runs NotificationExecutor.
	/// </summary>
	public static class NotificationManagerService
	{
		private const string EventUrlFormat =
			"http://apps.eventhub.example/ViewModel/Nortaren.ViewModels.Program.EventProfile.EventProfilePageViewModel?id={0}&collectionName={1}";

		public static Context StaticContext { get; set; }

		public static void Update()
		{
			var alarmManager = (AlarmManager)StaticContext.GetSystemService(Context.AlarmService);
			var remind = SettingManager.NotificationsSwitcher;
			foreach (var collectionName in EntitiesManager.GetCurrentConferenceCollectionNames(CollectionTypes.Events))
			{
				try
				{
					UpdateCollection(alarmManager, collectionName, remind);
				}
				catch (SQLiteException exception)
				{
					// The collection's table is made when the conference is loaded; until then it has no reminders.
					Logger.Instance.Log(exception);
				}
			}
		}

		private static void UpdateCollection(AlarmManager alarmManager, string collectionName, bool remind)
		{
			var favoriteIds = DataManager.GetFavorites(collectionName).Select(item => item.ID).ToList();
			foreach (var item in DataManager.GetItems(collectionName))
			{
				var begin = item.Fields["DateBegin"].Value as DateTime?;
				var intent = new Intent(StaticContext, typeof(NotificationExecutor));
				intent.PutExtra(NotificationExecutor.IdExtra, item.ID);
				intent.PutExtra(NotificationExecutor.TitleExtra, item.Fields["Title"].Value as string);
				intent.PutExtra(NotificationExecutor.BeginExtra, begin != null ? begin.Value.ToString("HH:mm") : "");
				intent.PutExtra(NotificationExecutor.UrlExtra, string.Format(EventUrlFormat, item.ID, collectionName));
				var alarm = PendingIntent.GetBroadcast(StaticContext, (int)item.ID, intent, PendingIntentFlags.UpdateCurrent);

				alarmManager.Cancel(alarm);
				if (remind && favoriteIds.Contains(item.ID) && begin != null && begin.Value - SettingManager.RemindBeforeTime > DateTime.Now)
					alarmManager.Set(AlarmType.RtcWakeup, new DateTimeOffset(begin.Value - SettingManager.RemindBeforeTime).ToUnixTimeMilliseconds(), alarm);
			}
		}
	}
}
