/*
 * Exposes three events, each carrying AnalyticsTrackerEventArgs, for tracked events and for screen
 * views starting and stopping.
 */
using System;

namespace Nortaren.ApplicationObjects
{
    public interface IAnalyticsTrackerSource
    {
        event EventHandler<AnalyticsTrackerEventArgs> EventTracked;

        event EventHandler<AnalyticsTrackerEventArgs> ViewStartingTracked;

        event EventHandler<AnalyticsTrackerEventArgs> ViewStoppingTracked;
    }
}
