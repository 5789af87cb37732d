/*
 * Turns analytics calls into events: each Track method raises its matching event on the main
 * thread through InvokeOnMainThread, so subscribers always handle them there. Calls made while an
 * event has no subscriber are dropped, not queued.
 */
using System;
using Cirrious.MvvmCross.ViewModels;

namespace Nortaren.ApplicationObjects
{
    public class AnalyticsTrackerApplicationObject : MvxNavigatingObject, IAnalyticsTracker, IAnalyticsTrackerSource
    {
        public event EventHandler<AnalyticsTrackerEventArgs> EventTracked;
        public event EventHandler<AnalyticsTrackerEventArgs> ViewStartingTracked;
        public event EventHandler<AnalyticsTrackerEventArgs> ViewStoppingTracked;

        #region IAnalyticsTracker implementation

        public void TrackEvent (string category, string action, string label)
        {
            InvokeOnMainThread (() =>
            {
                // The handler is copied before the null check, so a subscriber leaving between the
                // check and the call cannot leave a null delegate to invoke.
                var handler = EventTracked;
                if (handler != null)
                {
                    handler (this, new AnalyticsTrackerEventArgs (category, action, label));
                }
            });
        }

        public void TrackViewStarting (string screenName)
        {
            InvokeOnMainThread (() =>
            {
                var handler = ViewStartingTracked;
                if (handler != null)
                {
                    // Only the screen name is passed; category, action and label stay unset.
                    handler (this, new AnalyticsTrackerEventArgs (screenName));
                }
            });
        }

        public void TrackViewStopping ()
        {
            InvokeOnMainThread (() =>
            {
                var handler = ViewStoppingTracked;
                if (handler != null)
                {
                    // Stopping carries no data, so the event arguments are empty.
                    handler (this, new AnalyticsTrackerEventArgs ());
                }
            });
        }

        #endregion
    }
}
