/*
 * Carries analytics data for one event: either a screen name alone, or a category, action and
 * label together. The fields the chosen constructor does not set stay null, and none can change
 * afterwards.
 */
using System;
namespace Nortaren.ApplicationObjects
{
    public class AnalyticsTrackerEventArgs : EventArgs
    {
        public AnalyticsTrackerEventArgs ()
		{
		}

        public AnalyticsTrackerEventArgs (string screenName)
		{
			ScreenName = screenName;
		}

		public AnalyticsTrackerEventArgs (string category, string action, string label)
		{
			Category = category;
			Action = action;
			Label = label;
		}

		public string Category { get; private set; }
		public string Action { get; private set; }
		public string Label { get; private set; }
		public string ScreenName { get; private set; }
    }
}
