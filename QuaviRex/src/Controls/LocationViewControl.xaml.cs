/*
 * Displays one location in a WPF user control. Thirteen location dependency properties (name, full
 * text, address parts, map type, two map files and coordinates) all share one change callback.
 * That callback rebuilds a LocationInfo snapshot and raises PropertyChanged for the computed
 * display properties the XAML reads: header, details, full text, image URIs and URL flags. The map
 * buttons open the location in a browser, either as the text itself when it is a web address or as
 * a Google Maps search built from the address text or the coordinates.
 */
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for LocationViewControl.xaml
    /// </summary>
    public partial class LocationViewControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Tag passed to Log.d so this control's log lines can be told apart.
        /// </summary>
        private const string TAG = "LocationViewControl";

        /// <summary>
        /// Snapshot rebuilt from the dependency properties; it is never edited in place.
        /// </summary>
        private LocationInfo _Location;
        public LocationInfo Location
        {
            get
            {
                return _Location;
            }
            // Every assignment raises notifications for all derived properties, even when the
            // value is equal. No notification is raised for Location itself, so bindings should
            // target the derived properties.
            set
            {
                _Location = value;

                OnLocationChanged();
            }
        }

        /// <summary>
        /// Each location field shares OnLocationPropertyChanged, and WPF calls it only when the
        /// value actually changes. Setting several fields one after another rebuilds the
        /// LocationInfo once per field, and the last rebuild holds every value. The defaults are
        /// null, 0L and 0.0.
        /// </summary>
        public static readonly DependencyProperty LocationNameProperty = DependencyProperty.Register(nameof(LocationName), typeof(string), typeof(LocationViewControl), new PropertyMetadata(null, OnLocationPropertyChanged));
        public static readonly DependencyProperty LocationFullProperty = DependencyProperty.Register(nameof(LocationFull), typeof(string), typeof(LocationViewControl), new PropertyMetadata(null, OnLocationPropertyChanged));
        public static readonly DependencyProperty LocationCompanyProperty = DependencyProperty.Register(nameof(LocationCompany), typeof(string), typeof(LocationViewControl), new PropertyMetadata(null, OnLocationPropertyChanged));
        public static readonly DependencyProperty LocationStreetProperty = DependencyProperty.Register(nameof(LocationStreet), typeof(string), typeof(LocationViewControl), new PropertyMetadata(null, OnLocationPropertyChanged));
        public static readonly DependencyProperty LocationCityProperty = DependencyProperty.Register(nameof(LocationCity), typeof(string), typeof(LocationViewControl), new PropertyMetadata(null, OnLocationPropertyChanged));
        public static readonly DependencyProperty LocationStateProperty = DependencyProperty.Register(nameof(LocationState), typeof(string), typeof(LocationViewControl), new PropertyMetadata(null, OnLocationPropertyChanged));
        public static readonly DependencyProperty LocationZipProperty = DependencyProperty.Register(nameof(LocationZip), typeof(string), typeof(LocationViewControl), new PropertyMetadata(null, OnLocationPropertyChanged));
        public static readonly DependencyProperty LocationCountryProperty = DependencyProperty.Register(nameof(LocationCountry), typeof(string), typeof(LocationViewControl), new PropertyMetadata(null, OnLocationPropertyChanged));
        /// <summary>
        /// Stored as long, but ToLocationInfo casts it to int.
        /// </summary>
        public static readonly DependencyProperty LocationMapTypeProperty = DependencyProperty.Register(nameof(LocationMapType), typeof(long), typeof(LocationViewControl), new PropertyMetadata(0L, OnLocationPropertyChanged));
        public static readonly DependencyProperty LocationMapFileProperty = DependencyProperty.Register(nameof(LocationMapFile), typeof(string), typeof(LocationViewControl), new PropertyMetadata(null, OnLocationPropertyChanged));
        public static readonly DependencyProperty LocationMapFileOtherProperty = DependencyProperty.Register(nameof(LocationMapFileOther), typeof(string), typeof(LocationViewControl), new PropertyMetadata(null, OnLocationPropertyChanged));
        public static readonly DependencyProperty LocationLatitudeProperty = DependencyProperty.Register(nameof(LocationLatitude), typeof(double), typeof(LocationViewControl), new PropertyMetadata(0.0, OnLocationPropertyChanged));
        public static readonly DependencyProperty LocationLongitudeProperty = DependencyProperty.Register(nameof(LocationLongitude), typeof(double), typeof(LocationViewControl), new PropertyMetadata(0.0, OnLocationPropertyChanged));

        public string LocationName
        {
            get { return (string)this.GetValue(LocationNameProperty); }
            set { this.SetValue(LocationNameProperty, value); }
        }
        public string LocationFull
        {
            get { return (string)GetValue(LocationFullProperty); }
            set { SetValue(LocationFullProperty, value); }
        }
        public string LocationCompany
        {
            get { return (string)GetValue(LocationCompanyProperty); }
            set { SetValue(LocationCompanyProperty, value); }
        }
        public string LocationStreet
        {
            get { return (string)GetValue(LocationStreetProperty); }
            set { SetValue(LocationStreetProperty, value); }
        }
        public string LocationCity
        {
            get { return (string)GetValue(LocationCityProperty); }
            set { SetValue(LocationCityProperty, value); }
        }
        public string LocationState
        {
            get { return (string)GetValue(LocationStateProperty); }
            set { SetValue(LocationStateProperty, value); }
        }
        public string LocationZip
        {
            get { return (string)GetValue(LocationZipProperty); }
            set { SetValue(LocationZipProperty, value); }
        }
        public string LocationCountry
        {
            get { return (string)GetValue(LocationCountryProperty); }
            set { SetValue(LocationCountryProperty, value); }
        }
        public long LocationMapType
        {
            get { return (long)GetValue(LocationMapTypeProperty); }
            set { SetValue(LocationMapTypeProperty, value); }
        }
        public string LocationMapFile
        {
            get { return (string)GetValue(LocationMapFileProperty); }
            set { SetValue(LocationMapFileProperty, value); }
        }
        public string LocationMapFileOther
        {
            get { return (string)GetValue(LocationMapFileOtherProperty); }
            set { SetValue(LocationMapFileOtherProperty, value); }
        }
        public double LocationLatitude
        {
            get { return (double)GetValue(LocationLatitudeProperty); }
            set { SetValue(LocationLatitudeProperty, value); }
        }
        public double LocationLongitude
        {
            get { return (double)GetValue(LocationLongitudeProperty); }
            set { SetValue(LocationLongitudeProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// SearchText has no change callback, so setting it does not rebuild Location or raise any
        /// notification.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(nameof(SearchText), typeof(string), typeof(LocationViewControl), new PropertyMetadata(null));
        public string SearchText
        {
            get { return (string)this.GetValue(SearchTextProperty); }
            set { this.SetValue(SearchTextProperty, value); }
        }

        public bool IncludeCompanyInDisplay { get; set; }  =false;


        public LocationViewControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Copies each location property into a new LocationInfo, except LocationFull. Details and
        /// FullLocation read LocationFull directly from the dependency property instead.
        /// </summary>
        LocationInfo ToLocationInfo()
        {
            return new LocationInfo()
            {
                Name = LocationName,
                Company = LocationCompany,
                Street = LocationStreet,
                City = LocationCity,
                State = LocationState,
                Zip = LocationZip,
                Country = LocationCountry,
                MapType = (int)LocationMapType,
                MapFile = LocationMapFile,
                MapFileOther = LocationMapFileOther,
                Latitude = LocationLatitude,
                Longitude = LocationLongitude,
            };
        }


        /// <summary>
        /// The cast holds because every property using this callback is registered with
        /// LocationViewControl as its owner.
        /// </summary>
        private static void OnLocationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LocationViewControl)d).OnLocationPropertyChanged();
        }

        /// <summary>
        /// Public so callers can force a rebuild and a round of notifications without changing any
        /// property.
        /// </summary>
        public void OnLocationPropertyChanged()
        {
            Location = ToLocationInfo();
        }

        private void OnPropertyChanged(string sName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(sName));
        }

        public Uri ImageThumbnailUri
        {
            get
            {
                if (Location == null || string.IsNullOrEmpty(Location.MapFileOther))
                    return null;
                else
                    return new Uri(Path.Combine(App.LocationPicturePath, Location.MapFileOther));
            }
        }
        /// <summary>
        /// Same construction as ImageThumbnailUri, but it uses MapFile.
        /// </summary>
        public Uri ImageMapUri
        {
            get
            {
                if (Location == null || string.IsNullOrEmpty(Location.MapFile))
                    return null;
                else
                    return new Uri(Path.Combine(App.LocationPicturePath, Location.MapFile));
            }
        }

        /// <summary>
        /// The flags are recomputed on every read. Both Header and Details must be non-null and
        /// pass IsHTTP to count.
        /// </summary>
        public bool IsURL => IsHeaderURL || IsDetailsURL;
        public bool IsHeaderURL => Header != null && Header.IsHTTP();
        public bool IsDetailsURL => Details != null && Details.IsHTTP();

        public string Header
        {
            get
            {
                if (Location == null)
                    return null;

                return Location.Name;
            }
        }

        /// <summary>
        /// Prefers LocationFull when it has non-whitespace text; otherwise it falls back to the
        /// snapshot's location text. A leading copy of Header is then removed. For example, Header
        /// "Cafe" and LocationFull "Cafe\n12 Main St" become "\n12 Main St" after Substring(4), and
        /// then "12 Main St" after Trim.
        /// </summary>
        public string Details
        {
            get
            {
                string sDetails = null;
                if (!string.IsNullOrWhiteSpace(LocationFull))
                    sDetails = LocationFull;

                // A whitespace-only LocationFull leaves sDetails null, so this fallback runs; with
                // no Location the result stays null.
                if (string.IsNullOrEmpty(sDetails))
                    sDetails = Location?.GetLocationText(false, false);

                if (!string.IsNullOrEmpty(sDetails) && !string.IsNullOrEmpty(Header) && sDetails.StartsWith(Header))
                    sDetails = sDetails.Substring(Header.Length).Trim();

                return sDetails;
            }
        }

        // return the location Details + Address
        public string FullLocation
        {
            // Uses the same choice as Details but keeps any leading Header text, so the result can
            // still begin with the name.
            get
            {
                string sDetails = null;
                if (!string.IsNullOrWhiteSpace(LocationFull))
                    sDetails = LocationFull;

                if (string.IsNullOrEmpty(sDetails))
                    sDetails = Location?.GetLocationText(false, false);

                return sDetails;
            }
        }

        /// <summary>
        /// Lists every property derived from Location or LocationFull. A LocationFull change
        /// reaches here too, because its callback reassigns Location. A new computed property must
        /// be added to this list, or its bindings will not refresh.
        /// </summary>
        protected void OnLocationChanged()
        {
            OnPropertyChanged(nameof(Header));
            OnPropertyChanged(nameof(Details));
            OnPropertyChanged(nameof(ImageThumbnailUri));
            OnPropertyChanged(nameof(ImageMapUri));
            OnPropertyChanged(nameof(IsURL));
            OnPropertyChanged(nameof(IsHeaderURL));
            OnPropertyChanged(nameof(IsDetailsURL));
            OnPropertyChanged(nameof(FullLocation));
        }

        /// <summary>
        /// Both map buttons open the same map, built from the current snapshot.
        /// </summary>
        private void ButtonMapPin_Click(object sender, RoutedEventArgs e)
        {
            LaunchMapInBrowser();
        }

        private void ButtonMapMain_Click(object sender, RoutedEventArgs e)
        {
            LaunchMapInBrowser();
        }

        /// <summary>
        /// Does nothing without a snapshot. Otherwise it passes GetLocationText(true, false)
        /// together with the snapshot's coordinates to the static overload.
        /// </summary>
        private void LaunchMapInBrowser()
        {
            if (Location == null)
                return;

            LaunchMapInBrowser(Location.GetLocationText(true, false), Location.Latitude, Location.Longitude);
        }

        /// <summary>
        /// Launch map in browser
        /// </summary>
        public static void LaunchMapInBrowser(string sLocation, double dLatitude, double dLongitude)
        {
            // Returns early only when the text is blank and both coordinates are exactly 0, so a
            // point at 0,0 with no text counts as no location.
            if (string.IsNullOrWhiteSpace(sLocation) && dLatitude == 0 && dLongitude == 0)
                return;

            Log.d(TAG, "LaunchMapInBrowser()");

            // Text that IsHTTP accepts is opened as given, and no Maps query is built.
            bool bIsURL = sLocation.IsHTTP();

            if (bIsURL)
            {
                Utility.LaunchBrowserURL(sLocation);
            }
            else
            {
                // https://developers.google.com/maps/documentation/urls/get-started#search-action

                // Note* if we don't have an address but we have coordinates, switch the location to the coordinates
                if (string.IsNullOrWhiteSpace(sLocation) && (dLatitude != 0 || dLongitude != 0))
                    sLocation = dLatitude.ToString(CultureInfo.InvariantCulture) + "," + dLongitude.ToString(CultureInfo.InvariantCulture);

                // google will replace carriage returns /n with + value, so change them to something else.
                sLocation = sLocation.Replace("\r\n", "\n");
                sLocation = sLocation.Replace("\r", "\n");
                // Example: "12 Main St\r\nSpringfield" first becomes "12 Main St\nSpringfield",
                // then "12 Main St, Springfield".
                sLocation = sLocation.Replace("\n", ", ");

                // With blank text, latitude 47.5 and longitude -122.3, the query is 47.5,-122.3;
                // the invariant culture keeps the dot as the decimal mark. UrlEncode turns this
                // into 47.5%2C-122.3, and spaces in address text become '+'.
                string sUrl = "https://www.google.com/maps/search/?api=1&" +
                    "query=" + WebUtility.UrlEncode(sLocation);
                Utility.LaunchBrowserURL(sUrl);
            }
        }

        /// <summary>
        /// Hyperlinks in the template are opened through the same browser launcher as the map.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Log.d(TAG, "Hyperlink_RequestNavigate()");

            Utility.LaunchBrowserURL(e.Uri.ToString());
            // Marking the event handled stops it from travelling further up the element tree.
            e.Handled = true;
        }
    }
}
