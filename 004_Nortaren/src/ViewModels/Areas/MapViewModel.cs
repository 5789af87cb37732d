/*
 * Places a parent's child areas on a map and lets the page switch between the map and a single
 * area's scheme. UpdateData builds an AreaListViewModel for parentId. PopulateMarkerList then
 * turns each area with a MapPoint into a Marker, picks out the one whose ID matches IdCurrentPin
 * and fits a bounding box to the parsed coordinates. HeaderTitles and VisibleMenu offer the scheme
 * only when there is exactly one marker and its area has a SchemeUrl. MapAndSchemeChangeCommand
 * maps a header index to which of the two views is visible.
 */
using Cirrious.MvvmCross.Commands;
using Nortaren.Mobile.Core.DAL;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;

namespace Nortaren.ViewModels.Areas
{
    /// <summary>
    /// Plain data for one map pin. Title and SetTitle write the same backing field.
    /// </summary>
    public class Marker
    {
        private string title;

        public string Address { get; set; }
        public long ID { get; set; }
        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public void SetTitle(string title)
        {
            this.title = title;
        }
    }

    public class MapViewModel : DisplayHtmlPageViewModel
    {
        private bool visibleMap;
        private bool visibleScheme;
        private string schemeUrl;

        private readonly long parentId;

        public Dictionary<string, string> CollectionNames;

        public static string StaticTitle
        {
            get { return Nortaren.Localization.LocalizationStrings.Instance.MapViewModelStaticTitle; }
        }

        public List<Marker> MarkerList { get; set; }

        /// <summary>
        /// The page starts with the map visible and the scheme hidden. The id becomes IdCurrentPin,
        /// the area to single out among the markers.
        /// </summary>
        public MapViewModel(long id, long parentId, string collectionName, string eventsCollectionName)
        {
            IdCurrentPin = id;

            this.parentId = parentId;
            CollectionNames = new Dictionary<string, string>();
            CollectionNames.Add("collectionName", collectionName);
            CollectionNames.Add("eventsCollectionName", eventsCollectionName);

            visibleMap = true;
            visibleScheme = false;
        }

        public long IdCurrentPin { get; set; }

        public Marker CurrentPinMarker { get; set; }

        /// <summary>
        /// MinLat, MinLon, MaxLat and MaxLon form the bounding box that PopulateMarkerList computes
        /// for the map to fit.
        /// </summary>
        public double MinLat { get; set; }

        public double MinLon { get; set; }

        public double MaxLat { get; set; }

        public double MaxLon { get; set; }

        public override string Title
        {
            get { return LocalizationStrings.MapViewModelTitle; }
        }

        public AreaListViewModel AreaList { get; set; }

        /// <summary>
        /// Reading this property has a side effect. When there is exactly one marker and its area,
        /// looked up in Areas, has a SchemeUrl, it copies that URL into SchemeUrl and returns true.
        /// </summary>
        public bool VisibleMenu
        {
            get
            {
                if (MarkerList != null && MarkerList.Count == 1)
                {
                    var item = DataManager.GetItem(MarkerList.First().ID, "Areas");
                    if (!string.IsNullOrWhiteSpace(item.Fields["SchemeUrl"].Value))
                    {
                        SchemeUrl = item.Fields["SchemeUrl"].Value;
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Index 0 is always the map label, and index 1, when present, is the scheme label,
        /// matching the indices MapAndSchemeChangeCommand handles. Like VisibleMenu, it sets
        /// SchemeUrl whenever it adds the scheme entry.
        /// </summary>
        public List<string> HeaderTitles
        {
            get
            {
                List<string> result = new List<string>();

                result.Add(LocalizationStrings.MapViewModelMenuTextMap);

                if (MarkerList != null && MarkerList.Count == 1)
                {
                    var item = DataManager.GetItem(MarkerList.First().ID, "Areas");
                    if (!string.IsNullOrWhiteSpace(item.Fields["SchemeUrl"].Value))
                    {
                        SchemeUrl = item.Fields["SchemeUrl"].Value;
                        result.Add(LocalizationStrings.MapViewModelMenuTextScheme);
                    }
                }

                return result;
            }
        }

        public bool VisibleMap
        {
            get { return visibleMap; }
            set
            {
                visibleMap = value;
                RaisePropertyChanged(() => VisibleMap);
            }
        }

        public bool VisibleScheme
        {
            get { return visibleScheme; }
            set
            {
                visibleScheme = value;
                RaisePropertyChanged(() => VisibleScheme);
            }
        }

        public string SchemeUrl
        {
            get { return schemeUrl; }
            set
            {
                schemeUrl = value;
                RaisePropertyChanged(() => SchemeUrl);
            }
        }

        /// <summary>
        /// Both navigation commands take an area ID as their parameter, so the view supplies the ID
        /// of the chosen marker.
        /// </summary>
        public ICommand GoSchemeCommand
        {
            get
            {
                return new Cirrious.MvvmCross.Commands.MvxRelayCommand<long>((id) =>
                {
                    RequestNavigate<AreaDisplayHtmlPageViewModel>(new { areaId = id, collectionName = CollectionNames["collectionName"] });
                });
            }
        }

        public ICommand GoAreaCommand
        {
            get
            {
                return new Cirrious.MvvmCross.Commands.MvxRelayCommand<long>((id) =>
                {
                    RequestNavigate<AreaProfilePageViewModel>(new { id, collectionName = CollectionNames["collectionName"], eventsCollectionName = CollectionNames["eventsCollectionName"] });
                });
            }
        }

        /// <summary>
        /// Index 0 shows the map and hides the scheme, -1 is ignored, and any other index shows the
        /// scheme and hides the map.
        /// </summary>
        public MvxRelayCommand<int> MapAndSchemeChangeCommand
        {
            get
            {
                return new MvxRelayCommand<int>((index) =>
                {
                    if (index == 0)
                    {
                        VisibleMap = true;
                        VisibleScheme = false;
                    }
                    else if (index != -1)
                    {
                            VisibleMap = false;
                            VisibleScheme = true;
                    }
                });
            }
        }

        public System.Func<string, bool> GoItemOrUrl
        {
            get
            {
                return url =>
                {
                    return OpenUrl(url);
                };
            }
        }

        /// <summary>
        /// Always starts from an empty MarkerList. When AreaList is null the list stays empty and
        /// the bounds keep their previous values.
        /// </summary>
        public void PopulateMarkerList()
        {
            MarkerList = new List<Marker>();
            if (AreaList != null)
            {
                // The bounds start inverted at the float extremes, so the first parsed point sets
                // all four.
                MaxLat = MaxLon = float.MinValue;
                MinLat = MinLon = float.MaxValue;
                foreach (var item in AreaList.Items)
                {
                    // Areas without a MapPoint get no marker. An area whose MapPoint fails to
                    // parse still gets a marker, left at coordinates 0,0, and it does not affect
                    // the bounds.
                    if (!string.IsNullOrWhiteSpace(item.Item.Fields["MapPoint"].Value))
                    {
                        var marker = new Marker();

                        marker.ID = item.Item.ID;
                        marker.SetTitle(item.ShortTitle);
                        if (item.Item.Fields["Address"].Value != null)
                        {
                            marker.Address = item.Item.Fields["Address"].Value.ToString();
                        }

                        string mapPoint = item.Item.Fields["MapPoint"].Value.ToString();

                        if (!string.IsNullOrEmpty(mapPoint))
                        {
                            // MapPoint is read as two comma-separated numbers in invariant
                            // culture, longitude first and latitude second; "10.5, 20.25" gives
                            // lon 10.5 and lat 20.25. Any other part count, or a parse failure on
                            // either part, leaves the marker's coordinates unset.
                            List<string> splitLatLon = mapPoint.Split(new char[] { ',' }).ToList();
                            if (splitLatLon.Count == 2)
                            {
                                double lat = 0;
                                double lon = 0;

                                if (double.TryParse(splitLatLon[0], NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out lon) && double.TryParse(splitLatLon[1], NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out lat))
                                {
                                    marker.Latitude = lat;
                                    marker.Longitude = lon;
                                    if (lat > MaxLat)
                                        MaxLat = lat;
                                    if (lat < MinLat)
                                        MinLat = lat;
                                    if (lon > MaxLon)
                                        MaxLon = lon;
                                    if (lon < MinLon)
                                        MinLon = lon;
                                }
                            }
                        }

                        // CurrentPinMarker is assigned only on a match, so it keeps any earlier
                        // value when no marker has IdCurrentPin.
                        if (marker.ID == IdCurrentPin)
                        {
                            CurrentPinMarker = marker;
                        }

                        MarkerList.Add(marker);
                    }

                    // These notifications fire once per area in AreaList, including areas that
                    // have no MapPoint.
                    RaisePropertyChanged(() => VisibleMenu);
                    RaisePropertyChanged(() => HeaderTitles);
                }

                // A span under 0.1 is widened to exactly 0.1 around its centre, so a single point
                // at lat 20.25 gives 20.20 to 20.30. With no parsed point, the inverted float
                // bounds sum to 0, and the box becomes -0.05 to 0.05.
                if (MaxLat - MinLat < 0.1)
                {
                    double centerLat = (MaxLat + MinLat) / 2;
                    MaxLat = centerLat + 0.05;
                    MinLat = centerLat - 0.05;
                }
                if (MaxLon - MinLon < 0.1)
                {
                    double centerLon = (MaxLon + MinLon) / 2;
                    MaxLon = centerLon + 0.05;
                    MinLon = centerLon - 0.05;
                }
            }

            RaisePropertyChanged(() => MarkerList);
        }

        /// <summary>
        /// Each call rebuilds AreaList from the data store, so the markers and bounds are
        /// recomputed from the current children of parentId.
        /// </summary>
        public override void UpdateData()
        {
            base.UpdateData();

            AreaList = new AreaListViewModel(parentId, CollectionNames);

            PopulateMarkerList();
            RaisePropertyChanged(() => MarkerList);
        }
    }
}
