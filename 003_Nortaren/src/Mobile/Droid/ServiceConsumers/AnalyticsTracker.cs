/*
 * Forwards events and screen starts and stops raised by IAnalyticsTrackerSource to Google
 * Analytics through EasyTracker. Every hit first gets a tracker from GetTracker, which needs the
 * presenter's FragmentContainer as context and a non-blank tracking id from the metadata store.
 * Without either, the hit is dropped silently.
 */
using System.Collections.Generic;
using System.Linq;
using Google.Analytics.Tracking;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Core.DAL;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Views;

namespace Nortaren.Mobile.Droid.ServiceConsumers
{
	public class AnalyticsTracker
	{
		public AnalyticsTracker ()
		{
			var source = Mvx.Resolve<IAnalyticsTrackerSource> ();
			source.EventTracked += (s, a) => {
				TrackEvent (a.Category, a.Action, a.Label);
			};
			source.ViewStartingTracked += (s, a) => {
				TrackViewStarting (a.ScreenName);
			};
			source.ViewStoppingTracked += (s, a) => {
				TrackViewStopping ();
			};

			// Dispatch sessions in 5 secods period
			((ServiceManager)GAServiceManager.Instance).SetLocalDispatchPeriod (5);
		}

		public void TrackEvent (string category, string action, string label)
		{
			var tracker = GetTracker ();
			if (tracker != null) {				
				IDictionary<string, string> hitParameters = MapBuilder.CreateEvent (category, action, label, null).Build ();
				tracker.Send (hitParameters);
			}
		}

		public void TrackViewStarting (string screenName)
		{
			var tracker = GetTracker ();
			if (tracker != null) {
				// &cd is the screen name parameter. It stays set on the tracker, so later event
				// hits carry it until TrackViewStopping clears it.
				tracker.Set ("&cd", screenName);
				IDictionary<string, string> hitParameters = MapBuilder.CreateAppView ().Build ();
				tracker.Send (hitParameters);
			}
		}

		public void TrackViewStopping ()
		{
			var tracker = GetTracker ();
			if (tracker != null) {
				tracker.Set ("&cd", null);
			}
		}

		protected EasyTracker GetTracker ()
		{
			// The cast throws unless the registered presenter is a NortarenPresenter, which is
			// what Setup registers.
			var presenter = (NortarenPresenter)Mvx.Resolve<IMvxViewPresenter> ();
			var context = presenter.FragmentContainer;
			if (context != null) {				
				var analytics = EasyTracker.GetInstance (context);
				var metadata = DataManager.GetItemsWhere ("Parameter", "GoogleAnalyticsAppId", "Metadata").FirstOrDefault ();
				if (metadata != null) {
					string trackingId = (string)metadata.Fields ["Value"].Value;
					if (!string.IsNullOrWhiteSpace (trackingId)) {
						// The tracking id is re-read and applied on every call, so a changed
						// metadata value takes effect on the next hit.
						analytics.Set ("&tid", trackingId);
						return analytics;
					}
				}
			}
			return null;
		}
	}
}
