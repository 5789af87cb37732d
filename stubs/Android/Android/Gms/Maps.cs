// Stand-in of Google Play Services (common, maps): a map view that keeps its markers, camera and settings, and draws no map.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Common
{
	public class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0, ServiceVersionUpdateRequired = 2, ServiceDisabled = 3;
	}

	public static class GooglePlayServicesUtil
	{
		// The stand-in device has Play Services.
		public static int IsGooglePlayServicesAvailable(Context context) { return ConnectionResult.Success; }
		public static bool IsUserRecoverableError(int errorCode) { return errorCode == ConnectionResult.ServiceVersionUpdateRequired || errorCode == ConnectionResult.ServiceDisabled; }
		/// <summary>
		/// This stub shows a plain message for any code and returns true, while Google's method
		/// offers a resolution dialog and returns false without one for an error that is not
		/// user-recoverable.
		/// </summary>
		public static bool ShowErrorDialogFragment(int errorCode, Activity activity, int requestCode, IDialogInterfaceOnCancelListener cancelListener)
		{
			var d = new AlertDialog.Builder(activity).SetMessage("Google Play services error " + errorCode).Create();
			if (cancelListener != null) d.SetOnCancelListener(cancelListener);
			d.Show();
			return true;
		}
	}
}

namespace Android.Gms.Maps
{
	public static class MapsInitializer
	{
		public static int Initialize(Context context) { return 0; }
	}

	public class CameraUpdate : Java.Lang.Object
	{
		internal LatLng Target;
	}

	public static class CameraUpdateFactory
	{
		/// <summary>
		/// Only the centre is kept, and padding is ignored, so the zoom stays as it was; on the
		/// device the camera zooms so that the whole bounds fit inside the padding.
		/// </summary>
		public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) { return new CameraUpdate { Target = bounds.Center }; }
	}

	public class UiSettings : Java.Lang.Object
	{
		public bool MyLocationButtonEnabled { get; set; } = true;
		public bool ZoomControlsEnabled { get; set; } = true;
	}

	public class GoogleMap : Java.Lang.Object
	{
		public const int MapTypeNormal = 1;

		public interface IOnMapClickListener { void OnMapClick(LatLng point); }
		public interface IInfoWindowAdapter { View GetInfoContents(Marker marker); View GetInfoWindow(Marker marker); }

		public class InfoWindowClickEventArgs : EventArgs { public InfoWindowClickEventArgs(Marker marker) { Marker = marker; } public Marker Marker { get; private set; } }
		public class CameraChangeEventArgs : EventArgs { public CameraChangeEventArgs(CameraPosition position) { Position = position; } public CameraPosition Position { get; private set; } }

		readonly List<Marker> markers = new List<Marker>();
		IOnMapClickListener mapClickListener;
		int nextMarker;

		public UiSettings UiSettings { get; } = new UiSettings();
		public bool MyLocationEnabled { get; set; }
		public bool TrafficEnabled { get; set; }
		public int MapType { get; set; } = MapTypeNormal;
		public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2f);
		public IInfoWindowAdapter InfoWindowAdapter { get; private set; }
		public IList<Marker> Markers { get { return markers.AsReadOnly(); } }

		public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
		public event EventHandler<CameraChangeEventArgs> CameraChange;

		public Marker AddMarker(MarkerOptions options) { var m = new Marker(this, "m" + nextMarker++, options); markers.Add(m); return m; }
		internal void Remove(Marker m) { markers.Remove(m); }
		public void SetOnMapClickListener(IOnMapClickListener l) { mapClickListener = l; }
		public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) { InfoWindowAdapter = adapter; }
		public void AnimateCamera(CameraUpdate update) { Android.OS.Looper.MainLooper.Post(() => Apply(update)); }
		void Apply(CameraUpdate u)
		{
			CameraPosition = new CameraPosition(u.Target, CameraPosition.Zoom);
			if (CameraChange != null) CameraChange(this, new CameraChangeEventArgs(CameraPosition));
		}

		// The host's taps: on the map, on a marker, on a marker's info window.
		public void TapMap(LatLng point) { if (mapClickListener != null) mapClickListener.OnMapClick(point); }
		public void TapMarker(Marker m) { m.ShowInfoWindow(); }
		public void TapInfoWindow(Marker m) { if (InfoWindowClick != null) InfoWindowClick(this, new InfoWindowClickEventArgs(m)); }
	}

	// A map view; its lifecycle calls come from the fragment that holds it, as on the device.
	public class MapView : FrameLayout
	{
		GoogleMap map;
		public MapView(Context context) : base(context) { }
		public MapView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public MapView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected MapView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public GoogleMap Map { get { return map ?? (map = new GoogleMap()); } }
		public bool IsResumed { get; private set; }
		public void OnCreate(Bundle savedInstanceState) { }
		public void OnResume() { IsResumed = true; }
		public void OnPause() { IsResumed = false; }
		public void OnDestroy() { IsResumed = false; }
		public void OnLowMemory() { }
		public void OnSaveInstanceState(Bundle outState) { }
	}
}

namespace Android.Gms.Maps.Model
{
	public class LatLng : Java.Lang.Object
	{
		/// <summary>
		/// Values are stored as given in this stub; the device's LatLng clamps latitude to -90..90
		/// and wraps longitude into -180..180.
		/// </summary>
		public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
		public override string ToString() { return "lat/lng: (" + Latitude + "," + Longitude + ")"; }
	}

	public class LatLngBounds : Java.Lang.Object
	{
		public LatLngBounds(LatLng southwest, LatLng northeast) { Southwest = southwest; Northeast = northeast; }
		public LatLng Southwest { get; private set; }
		public LatLng Northeast { get; private set; }
		/// <summary>
		/// This is a plain average: bounds from longitude 170 east to -170 give 0 here, while the
		/// device treats the span as crossing the antimeridian and gives 180.
		/// </summary>
		public LatLng Center { get { return new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2); } }
	}

	public class CameraPosition : Java.Lang.Object
	{
		public CameraPosition(LatLng target, float zoom) { Target = target; Zoom = zoom; }
		public LatLng Target { get; private set; }
		public float Zoom { get; private set; }
	}

	public class BitmapDescriptor : Java.Lang.Object { internal Bitmap Bitmap; internal int ResourceId; }

	public static class BitmapDescriptorFactory
	{
		public static BitmapDescriptor FromBitmap(Bitmap image) { return new BitmapDescriptor { Bitmap = image }; }
	}

	public class MarkerOptions : Java.Lang.Object
	{
		public LatLng Position { get; private set; }
		public string Title { get; private set; }
		public string Snippet { get; private set; }
		public BitmapDescriptor Icon { get; private set; }
		public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
		public MarkerOptions SetTitle(string title) { Title = title; return this; }
		public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
		public MarkerOptions InvokeIcon(BitmapDescriptor icon) { Icon = icon; return this; }
	}

	public class Marker : Java.Lang.Object
	{
		readonly GoogleMap map;
		internal Marker(GoogleMap map, string id, MarkerOptions o) { this.map = map; Id = id; Position = o.Position; Title = o.Title; Snippet = o.Snippet; Icon = o.Icon; }
		public string Id { get; private set; }
		public LatLng Position { get; set; }
		public string Title { get; set; }
		public string Snippet { get; set; }
		public BitmapDescriptor Icon { get; private set; }
		public bool IsInfoWindowShown { get; private set; }
		// The view the map's info-window adapter made when the info window was last shown.
		public Android.Views.View InfoWindow { get; private set; }
		public void SetIcon(BitmapDescriptor icon) { Icon = icon; }
		public void Remove() { map.Remove(this); }
		public void ShowInfoWindow()
		{
			IsInfoWindowShown = true;
			var a = map.InfoWindowAdapter;
			InfoWindow = a != null ? (a.GetInfoWindow(this) ?? a.GetInfoContents(this)) : null;
		}
		public void HideInfoWindow() { IsInfoWindowShown = false; InfoWindow = null; }
	}
}
