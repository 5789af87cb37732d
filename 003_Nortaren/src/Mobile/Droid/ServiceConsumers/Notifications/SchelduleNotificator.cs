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
		}

		private void Source_FaveStateChanged (object sender, FaveStateChangedEventArgs e)
		{
			NotificationManagerService.Update ();
		}
	}
}
