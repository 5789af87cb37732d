/*
 * Calls NotificationManagerService.Update whenever IFavoritesManagerClient reports a favorite
 * state change or an alarms setting change; the event arguments are not inspected. The
 * subscriptions keep this instance reachable after Setup discards it.
 */
using Android.Content;
using Nortaren.ApplicationObjects;
using Cirrious.CrossCore;

namespace Nortaren.Mobile.Droid.ServiceConsumers.Notifications
{
	public class SchelduleNotificator
	{
		public SchelduleNotificator ()
		{
			var favService = Mvx.Resolve<IFavoritesManagerClient> ();
			favService.FaveStateChanged += Source_FaveStateChanged;
			favService.AlarmsSettingChanged += Source_AlarmsSettingChanged;
		}

		private void Source_FaveStateChanged (object sender, FaveStateChangedEventArgs e)
		{
			NotificationManagerService.Update ();
		}

		private void Source_AlarmsSettingChanged (object sender, AlarmsSettingChangedEventArgs e)
		{
			NotificationManagerService.Update ();
		}
	}
}
