/*
 * Shows the view model's markers on a Google map. Tapping a marker slides up a panel with its
 * title and address, and tapping the panel runs GoAreaCommand for that pin. The fragment passes
 * each lifecycle step (create, resume, pause, save, low memory, destroy) to the MapView, as
 * MapView requires its host to do. Play services availability, checked in OnResume, decides
 * whether markers are drawn. Map setup waits for the first layout or camera change so that bounds
 * can be fitted. markersDictionary links each drawn map marker to its view-model marker, and
 * IdCurrentPin, with 0 after a deselect, decides which pin uses the selector color.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Java.Lang;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels;
using Nortaren.ViewModels.Areas;
using Android.OS;
using System;
using Exception = System.Exception;
using String = System.String;
using Marker = Android.Gms.Maps.Model.Marker;

namespace Nortaren.Mobile.Droid.Views
{
	public class MapPageView : BaseView<MapViewModel>, GoogleMap.IOnMapClickListener, IDialogInterfaceOnCancelListener
	{
		/// <summary>
		/// Cleared and refilled by RenewMarker; the selection and recoloring code looks view-model
		/// data up through it.
		/// </summary>
		private Dictionary<Marker, Nortaren.ViewModels.Areas.Marker> markersDictionary = new Dictionary<Marker, Nortaren.ViewModels.Areas.Marker>();
		private MapView mapView;
		private RelativeLayout markerInfoPanel;
		private TextViewPlus markerTitle;
		private TextViewPlus markerDescription;
		GoogleMap map;
		/// <summary>
		/// Set in OnResume. RenewMarker draws nothing while it is false.
		/// </summary>
		bool isGooglePlayServicesAvailable;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, null, savedInstanceState);

			SetHeaderContent(Resource.Layout.MapHeader);

			View view = this.BindingInflate(Resource.Layout.MapView, null);

			mapView = view.FindViewById<MapView>(Resource.Id.map);

			this.markerInfoPanel = view.FindViewById<RelativeLayout>(Resource.Id.markerInfoPanel);
			this.markerTitle = view.FindViewById<TextViewPlus>(Resource.Id.markerTitle);
			this.markerDescription = view.FindViewById<TextViewPlus>(Resource.Id.markerSubTitle);
			var accentColor = this.ViewModel.ConferenceAccentColor;
			// Sets the alpha to 191 of 255, so the panel is partly see-through over the map.
			accentColor.A = 191;
			markerInfoPanel.SetBackgroundColor(accentColor);

			this.markerInfoPanel.Click += (param0, param1) => ViewModel.GoAreaCommand.Execute(this.ViewModel.IdCurrentPin);

			// The saved state must reach the MapView's own OnCreate before its map is used.
			mapView.OnCreate(savedInstanceState);

			map = mapView.Map;

			var frame = new FrameLayout(this.activity);
			frame.SetBackgroundColor(Color.Transparent);
			(view as ViewGroup).AddView(frame, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent));

			ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
			return view;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Initializes the Maps library before BitmapDescriptorFactory and camera updates are
			// used.
			MapsInitializer.Initialize(this.Activity);
		}

		void SetupMap()
		{
			if (map == null)
			{
				map = this.View.FindViewById<MapView>(Resource.Id.map).Map;
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			if (mapView != null)
				mapView.OnDestroy();
		}

		public override void OnResume()
		{
			base.OnResume();

			// When the check does not return Success, a recoverable problem shows the Play
			// services dialog with request code 1. This fragment is the dialog's cancel listener,
			// so cancelling leaves through OnCancel.
			int resultCode = GooglePlayServicesUtil.IsGooglePlayServicesAvailable(activity);

			if (resultCode != ConnectionResult.Success)
			{
				isGooglePlayServicesAvailable = false;
				if (GooglePlayServicesUtil.IsUserRecoverableError(resultCode))
				{
					GooglePlayServicesUtil.ShowErrorDialogFragment(
						resultCode, activity, 1, this);
				}
			}
			else
			{
				isGooglePlayServicesAvailable = true;
			}
			// Fetches the map again in case it was null when the view was created.
			SetupMap();

			mapView.OnResume();
		}

		public override void OnStart()
		{
			base.OnStart();
			ViewModel.UpdateData();
			InitializeMap();
		}


		public override void OnLowMemory()
		{
			base.OnLowMemory();
			mapView.OnLowMemory();
		}

		public override void OnPause()
		{
			base.OnPause();
			mapView.OnPause();
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			mapView.OnSaveInstanceState(outState);
		}

		void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Markers are only rebuilt while the fragment is resumed. Before that, LayoutChange
			// draws them once the map is laid out.
			if (e.PropertyName == "MarkerList" && IsResumed)
			{
				RenewMarker();
			}
		}

		/// <summary>
		/// Removes every drawn marker, ignoring any removal error, then adds one per MarkerList
		/// entry. Clearing first keeps the dictionary matched to what is on the map.
		/// </summary>
		void RenewMarker()
		{
			if (isGooglePlayServicesAvailable)
			{

				foreach (var item in this.markersDictionary)
				{
					try
					{
						item.Key.Remove();
					}
					catch (Exception)
					{
					}
				}
				markersDictionary.Clear();
				foreach (Nortaren.ViewModels.Areas.Marker item in ViewModel.MarkerList)
				{
					AddPinOverlay(item);
				}
				// Detaching before attaching keeps a single info-window handler across repeated
				// rebuilds.
				this.map.InfoWindowClick -= OnInfoWindowClick;
				this.map.InfoWindowClick += OnInfoWindowClick;
			}
		}

		private void AddPinOverlay(Nortaren.ViewModels.Areas.Marker marker)
		{
			// Picks the pin color. The selected pin uses ConferenceSelectorColor, a pin with no
			// color uses ConferenceAccentColor, and any other pin uses its own parsed color.
			// ChangeMarkersIcons applies the same rule.
			var iconBitmap = BitmapDescriptorFactory.FromBitmap(CreateColoredMarkerBitmap(marker.ID == this.ViewModel.IdCurrentPin ? this.ViewModel.ConferenceSelectorColor
																				   : String.IsNullOrEmpty(marker.Color) ? this.ViewModel.ConferenceAccentColor
																				   : Color.ParseColor(marker.Color)));

			var markerOptions = new MarkerOptions()
								.SetPosition(new LatLng(marker.Latitude, marker.Longitude))
								.SetTitle(marker.Title)
								.SetSnippet(marker.Address)
								.InvokeIcon(iconBitmap);

			this.markersDictionary.Add(map.AddMarker(markerOptions), marker);
		}

		/// <summary>
		/// Runs on each start. It subscribes LayoutChange to the MapView's layout event on API 11
		/// and later, and to the map's camera change on older versions.
		/// </summary>
		private void InitializeMap()
		{
			this.SetupMap();

			if (map != null)
			{
				if ((int)Build.VERSION.SdkInt >= 11)
				{
					this.mapView.LayoutChange += LayoutChange;
				}
				else
				{
					map.CameraChange += LayoutChange;
				}
			}
		}

		/// <summary>
		/// Unsubscribes itself first, so the setup below runs once per subscription. Fitting bounds
		/// with only a padding needs the map to have a size, which is why this waits for layout.
		/// </summary>
		void LayoutChange(object sender = null, EventArgs eventArgs = null)
		{
			if ((int)Build.VERSION.SdkInt >= 11)
			{
				this.mapView.LayoutChange -= LayoutChange;
			}
			else
			{
				map.CameraChange -= LayoutChange;
			}

			map.UiSettings.MyLocationButtonEnabled = false;
			map.UiSettings.ZoomControlsEnabled = false;
			map.MyLocationEnabled = false;
			map.TrafficEnabled = false;
			map.MapType = GoogleMap.MapTypeNormal;
			map.SetOnMapClickListener(this);

			if (this.IsResumed)
			{
				RenewMarker();
			}

			// The adapter turns marker taps into MarkerSelected events instead of showing an info
			// window.
			NortarenInfoWindowAdapter infoAdapter = new NortarenInfoWindowAdapter(this.activity);
			infoAdapter.MarkerSelected += MarkerSelected;
			map.SetInfoWindowAdapter(infoAdapter);


			if (this.IsLatLngAcceptable())
			{
				// Fits the camera to the view model's min/max box with 50 pixels of padding.
				map.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(
					new LatLngBounds(new LatLng(this.ViewModel.MinLat, this.ViewModel.MinLon),
					new LatLng(this.ViewModel.MaxLat, this.ViewModel.MaxLon)),
					50));
			}
		}

		/// <summary>
		/// Checks only that each latitude is within -90..90 and each longitude within -180..180.
		/// For example, a MinLat of 95 skips the camera fit.
		/// </summary>
		private bool IsLatLngAcceptable()
		{
			return this.ViewModel.MinLat >= -90 && this.ViewModel.MinLat <= 90 &&
				   this.ViewModel.MaxLat >= -90 && this.ViewModel.MaxLat <= 90 &&
				   this.ViewModel.MinLon >= -180 && this.ViewModel.MinLon <= 180 &&
				   this.ViewModel.MaxLon >= -180 && this.ViewModel.MaxLon <= 180;
		}

		private void MarkerSelected(object sender, MarkerSelectedEventArgs e)
		{
			// Matching on Id finds the entry even when the event's Marker object is a different
			// instance from the dictionary key.
			Marker currentMarker = this.markersDictionary.Keys.FirstOrDefault(x => x.Id == e.Marker.Id);

			if (currentMarker != null)
			{
				Nortaren.ViewModels.Areas.Marker marker = this.markersDictionary[currentMarker];
				this.markerTitle.Text = marker.Title;
				this.markerDescription.Text = marker.Address;
				// Storing the selected id here is what both the panel click command and
				// ChangeMarkersIcons read.
				ViewModel.IdCurrentPin = marker.ID;

				this.ChangeMarkersIcons();

				Animation mAnimationIn = AnimationUtils.LoadAnimation(this.activity, Resource.Animation.abc_slide_in_bottom_panel_animation);
				this.markerInfoPanel.StartAnimation(mAnimationIn);
				this.markerInfoPanel.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Redraws every pin's icon so that only the pin whose id equals IdCurrentPin has the
		/// selector color.
		/// </summary>
		private void ChangeMarkersIcons()
		{
			foreach (var item in this.markersDictionary)
			{
				var iconBitmap =
					BitmapDescriptorFactory.FromBitmap(CreateColoredMarkerBitmap(item.Value.ID == ViewModel.IdCurrentPin ? ViewModel.ConferenceSelectorColor
																	: String.IsNullOrEmpty(item.Value.Color) ? ViewModel.ConferenceAccentColor
																	: Color.ParseColor(item.Value.Color)));
				item.Key.SetIcon(iconBitmap);

			}
		}

		/// <summary>
		/// Tints the white pin with Multiply and draws the unchanged mask over it. The result is
		/// scaled to 40 dp high with the same aspect ratio. For example, a 60x90 drawable with 40
		/// dp converting to 80 pixels gives a 53x80 bitmap, since the float width of 53.3 is
		/// truncated.
		/// </summary>
		private Bitmap CreateColoredMarkerBitmap(Color color)
		{

			var bottomDrawable = this.Resources.GetDrawable(Resource.Drawable.pinmarkerwhitelightnew);
			bottomDrawable.SetColorFilter(color, PorterDuff.Mode.Multiply);

			var superimposedDrawable = this.Resources.GetDrawable(Resource.Drawable.pinmarkerwhitelightnewmask);
			LayerDrawable layerDrawable = new LayerDrawable(new[] { bottomDrawable, superimposedDrawable });

			//get bounds of original bitmap
			float aspectRatio = bottomDrawable.IntrinsicWidth / (float)bottomDrawable.IntrinsicHeight;
			float newHeight = ScreenHelper.ConvertDPIToPixels(40);
			float newWidth = newHeight * aspectRatio;

			Bitmap resultBitmap = Bitmap.CreateBitmap((int)newWidth, (int)newHeight, Bitmap.Config.Argb8888);

			Canvas canvas = new Canvas(resultBitmap);
			layerDrawable.SetBounds(0, 0, canvas.Width, canvas.Height);

			//draw final bitmap
			layerDrawable.Draw(canvas);

			return resultBitmap;
		}

		public void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs infoWindowClickEventArgs)
		{
		}

		/// <summary>
		/// Only acts while the panel is shown: it slides the panel out, resets IdCurrentPin to 0
		/// and recolors all pins to their unselected colors.
		/// </summary>
		public void OnMapClick(LatLng p0)
		{
			if (this.markerInfoPanel.Visibility == ViewStates.Visible)
			{
				Animation mAnimationOut = AnimationUtils.LoadAnimation(this.activity, Resource.Animation.abc_slide_out_bottom_panel_animation);
				this.markerInfoPanel.StartAnimation(mAnimationOut);
				this.markerInfoPanel.Visibility = ViewStates.Gone;
				ViewModel.IdCurrentPin = 0;
				ChangeMarkersIcons();
			}
		}

		/// <summary>
		/// Cancelling the Play services dialog leaves this page through the activity's back action.
		/// </summary>
		public void OnCancel(IDialogInterface dialog)
		{
			this.activity.OnBackPressed();
		}
	}
}
