/*
 * Replaces the map's info windows with a tap signal. When the map asks for a marker's window, the
 * adapter hides it, raises MarkerSelected with that marker and returns a 1x1 transparent view.
 * MapPageView subscribes to the event to show its own panel. MarkerSelectedEventArgs carries the
 * tapped marker.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;

using IInfoWindowAdapter = Android.Gms.Maps.GoogleMap.IInfoWindowAdapter;

namespace Nortaren.Mobile.Droid.Views
{
    public class NortarenInfoWindowAdapter : Java.Lang.Object, IInfoWindowAdapter
    {
        private Context context;

        public NortarenInfoWindowAdapter(Context context)
        {
            this.context = context;
        }

        public View GetInfoContents(Marker p0)
        {
            // Returning null here leaves the window contents to GetInfoWindow, which supplies the
            // whole view.
            return null;
        }

        public View GetInfoWindow(Marker p0)
        {
            RelativeLayout result = new RelativeLayout(this.context);
            result.LayoutParameters = new ViewGroup.LayoutParams(1, 1);
            result.SetBackgroundColor(Color.Transparent);

            // The window is hidden right away. The visible result of a tap is only the
            // MarkerSelected event.
            p0.HideInfoWindow();
            this.markerSelected(this, new MarkerSelectedEventArgs(p0));

            return result;
        }

        /// <summary>
        /// Starts as a no-op delegate, so raising the event in GetInfoWindow works even with no
        /// subscriber.
        /// </summary>
        private EventHandler<MarkerSelectedEventArgs> markerSelected = (e, a) => { };

        public event EventHandler<MarkerSelectedEventArgs> MarkerSelected
        {
            add
            {
                // Each pass combines the handler into a snapshot and installs it with
                // CompareExchange only if the field still holds that snapshot. Otherwise it
                // retries with the newer value, so concurrent adds and removes are not lost.
                var handler = this.markerSelected;
                EventHandler<MarkerSelectedEventArgs> comparand;
                do
                {
                    comparand = handler;
                    var newHandler = (EventHandler<MarkerSelectedEventArgs>)System.Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.markerSelected, newHandler, comparand);
                }
                while (!ReferenceEquals(handler, comparand));
            }

            remove
            {
                var handler = this.markerSelected;
                EventHandler<MarkerSelectedEventArgs> comparand;
                do
                {
                    comparand = handler;
                    // Same retry loop as add. Removing every subscriber still leaves the initial
                    // no-op delegate.
                    var newHandler = (EventHandler<MarkerSelectedEventArgs>)System.Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.markerSelected, newHandler, comparand);
                }
                while (!ReferenceEquals(handler, comparand));
            }
        }
    }

    public class MarkerSelectedEventArgs : EventArgs
    {
        public Marker Marker;

        public MarkerSelectedEventArgs(Marker marker)
        {
            Marker = marker;
        }
    }
}
