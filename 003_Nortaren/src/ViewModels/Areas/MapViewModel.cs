/*
 * Builds map markers for the areas that share one parent. Init records the parent and the pin to
 * highlight. UpdateData loads those areas through the base list, and PopulateMarkerList turns each
 * one that has a MapPoint into a Marker while tracking the latitude and longitude bounds the map
 * should show. Marker holds one pin's id, title, address, color and coordinates. GoAreaCommand
 * opens the profile of a tapped area by its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Localization;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ViewModels.Areas
{
    public class MapViewModel : AreaListPageViewModelBase
    {
        private string schemeUrl;
        private long parentId;

        public void Init(long id, long parentId, string collectionName)
        {
            Init(collectionName);

            IdCurrentPin = id;
            this.parentId = parentId;
            MarkerList = new List<Marker>();
        }

        public static string StaticTitle
        {
            get { return LocalizationStrings.Instance.MapViewModelStaticTitle; }
        }

        public List<Marker> MarkerList { get; set; }
        public long IdCurrentPin { get; set; }
        public Marker CurrentPinMarker { get; set; }
        public double MinLat { get; set; }
        public double MinLon { get; set; }
        public double MaxLat { get; set; }
        public double MaxLon { get; set; }

        public override string Title
        {
            get { return LocalizationStrings.MapViewModelTitle; }
        }

        public string SchemeUrl
        {
            get { return schemeUrl; }
            set
            {
                schemeUrl = value;
                RaisePropertyChanged("SchemeUrl");
            }
        }

        public bool CanZoom
        {
            get;
            set;
        }

        public ICommand GoAreaCommand
        {
            get
            {
                return new MvxCommand<long>((long id) => ShowViewModel<AreaProfilePageViewModel>(new { id = id, collectionName = CollectionName }));
            }
        }

        private void PopulateMarkerList()
        {
            MarkerList = new List<Marker>();
            // Bounds start inverted so the first point sets both ends. They use float limits
            // widened to double.
            MaxLat = MaxLon = float.MinValue;
            MinLat = MinLon = float.MaxValue;

            if (ItemsViewModel == null || ItemsViewModel.Items == null)
            {
                return;
            }

            foreach (var item in ItemsViewModel.Items)
            {
                // Areas without a map point get no marker.
                if (string.IsNullOrWhiteSpace((string)item.Item.Fields["MapPoint"].Value))
                {
                    RaisePropertyChanged("SchemeUrl");
                    RaisePropertyChanged("Title");
                    continue;
                }

                var marker = new Marker();
                marker.ID = item.Item.ID;
                marker.SetTitle(item.ShortTitle);

                string address;
                if (item.Item.TryGetValue("Address", out address))
                {
                    marker.Address = address;
                }

                string color = null;
                item.Item.TryGetValue("Color", out color);
                // A missing or blank color falls back to red, #FF0000. Marker.Color adds a leading
                // # to values that lack one.
                marker.Color = string.IsNullOrWhiteSpace(color) ? "#FF0000" : color;

                var mapPoint = item.Item.Fields["MapPoint"].Value.ToString();

                if (!string.IsNullOrEmpty(mapPoint))
                {
                    // MapPoint is read as longitude then latitude: "37.6,55.7" gives Longitude
                    // 37.6 and Latitude 55.7. Parsing uses the invariant culture, so the decimal
                    // separator is a dot. A point that does not split into two numbers still
                    // yields a marker, left at 0,0 and outside the bounds.
                    var coords = mapPoint.Split(new[] { ',' }).ToList();
                    if (coords.Count == 2)
                    {
                        double x = 0; double y = 0;

                        if (double.TryParse(coords[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y) &&
                            double.TryParse(coords[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x))
                        {

                            marker.Latitude = x;
                            marker.Longitude = y;

                            if (x > MaxLat)
                            {
                                MaxLat = x;
                            }

                            if (x < MinLat)
                            {
                                MinLat = x;
                            }

                            if (y > MaxLon)
                            {
                                MaxLon = y;
                            }

                            if (y < MinLon)
                            {
                                MinLon = y;
                            }
                        }
                    }
                }

                // CurrentPinMarker is assigned here only on a match, so it keeps any earlier value
                // when no marker matches IdCurrentPin.
                if (marker.ID == IdCurrentPin)
                {
                    CurrentPinMarker = marker;
                }

                MarkerList.Add(marker);
                RaisePropertyChanged("SchemeUrl");
                RaisePropertyChanged("Title");
            }

            // Spans under 0.1 degrees are widened to exactly 0.1 around their center, so a single
            // point at latitude 55.7 gives 55.65 to 55.75. When items exist but none has a marker,
            // the bounds are still inverted and their center is 0, so both axes become -0.05 to
            // 0.05.
            if ((MaxLat - MinLat) < 0.1)
            {
                var centerLat = (MaxLat + MinLat) / 2;
                MaxLat = centerLat + 0.05;
                MinLat = centerLat - 0.05;
            }

            if ((MaxLon - MinLon) < 0.1)
            {
                var centerLon = (MaxLon + MinLon) / 2;
                MaxLon = centerLon + 0.05;
                MinLon = centerLon - 0.05;
            }

            RaisePropertyChanged("MarkerList");
        }

        public override void UpdateData()
        {
            base.UpdateData();
            PopulateMarkerList();
        }

        /// <summary>
        /// Only the parent's direct children are loaded, so the map shows the pinned area together
        /// with its siblings.
        /// </summary>
        protected override IEnumerable<Mobile.Core.BL.Contracts.BusinessEntityBase> GetItems()
        {
            return DataManager.GetItemsWhere("ParentId", parentId, CollectionName);
        }
    }

    public class Marker
    {
        private string title;
        private string color;

        public string Address { get; set; }
        public long ID { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }

        public string Color
        {
            get { return color; }
            set
            {
                // Setting the current value again does nothing. Otherwise a missing # is
                // prepended, so "00FF00" is stored as "#00FF00".
                if (value == color)
                {
                    return;
                }

                if (value.StartsWith("#"))
                    color = value;
                else
                    color = "#" + value;
            }
        }

        public string Title
        {
            get { return title; }
            // Title and SetTitle write the same field.
            set { title = value; }
        }

        public void SetTitle(string title)
        {
            this.title = title;
        }
    }
}
