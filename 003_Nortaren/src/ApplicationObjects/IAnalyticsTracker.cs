/*
 * Contract for recording analytics events and the start and stop of screen views.
 */
namespace Nortaren.ApplicationObjects
{
    public interface IAnalyticsTracker
    {
        void TrackEvent(string category, string action, string label);

        void TrackViewStarting(string screenName);

        void TrackViewStopping();
    }
}
