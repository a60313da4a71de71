// Stand-in for Xamarin.Forms.GoogleMaps (no registry here serves it): the map control's model without a
// renderer, so nothing is drawn; the host reads the pins and raises taps through SendPinClicked/SendMapClicked.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType { Place }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        Distance(double kilometers) => Kilometers = kilometers;
        public double Kilometers { get; }
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers);
    }

    public class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var lat = 2 * radius.Kilometers / 111.32;
            return new MapSpan(center, lat, lat / Math.Cos(center.Latitude * Math.PI / 180));
        }
    }

    public class VisibleRegion
    {
        public VisibleRegion(Position nearLeft, Position nearRight, Position farLeft, Position farRight)
        {
            NearLeft = nearLeft;
            NearRight = nearRight;
            FarLeft = farLeft;
            FarRight = farRight;
        }

        public Position NearLeft { get; }
        public Position NearRight { get; }
        public Position FarLeft { get; }
        public Position FarRight { get; }
    }

    public class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }
        public double Zoom { get; }
    }

    public class CameraIdledEventArgs : EventArgs
    {
        public CameraIdledEventArgs(CameraPosition position) => Position = position;
        public CameraPosition Position { get; }
    }

    public class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin) => Pin = pin;
        public Pin Pin { get; }
    }

    /// <summary>
    /// Carries no data in this stub, whereas the library's MapClickedEventArgs gives the tapped map
    /// position as Point.
    /// </summary>
    public class MapClickedEventArgs : EventArgs
    {
    }

    public class BitmapDescriptor
    {
        internal BitmapDescriptor(string description) => Description = description;
        public string Description { get; }
        public override string ToString() => Description;
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(Color color)
        {
            var hex = color.ToHex();
            return new BitmapDescriptor("marker #" + hex.Substring(hex.Length - 6));
        }

        public static BitmapDescriptor FromBundle(string name) => new BitmapDescriptor(name);
    }

    public class Pin
    {
        public object Tag { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public Position Position { get; set; }
        public PinType Type { get; set; }
        public BitmapDescriptor Icon { get; set; }
    }

    public class UiSettings
    {
        public bool ZoomControlsEnabled { get; set; } = true;
        public bool CompassEnabled { get; set; } = true;
        public bool MapToolbarEnabled { get; set; } = true;
        public bool TiltGesturesEnabled { get; set; } = true;
        public bool RotateGesturesEnabled { get; set; } = true;
        public bool MyLocationButtonEnabled { get; set; }
    }

    public class Map : View
    {
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public UiSettings UiSettings { get; } = new UiSettings();
        public bool MyLocationEnabled { get; set; }
        public VisibleRegion Region { get; private set; }

        public event EventHandler<PinClickedEventArgs> PinClicked;
        public event EventHandler<MapClickedEventArgs> MapClicked;
        public event EventHandler<CameraIdledEventArgs> CameraIdled;

        // As a phone's map does, the camera moves for a moment (an animation that a later move replaces) and then idles.
        public void MoveToRegion(MapSpan span)
        {
            var c = span.Center;
            double lat = span.LatitudeDegrees / 2, lon = span.LongitudeDegrees / 2;
            // Region is set here at once from the span, as a rectangle around its centre; in the
            // library the renderer sets it from the area the native map really shows after the
            // camera has moved.
            Region = new VisibleRegion(new Position(c.Latitude - lat, c.Longitude - lon), new Position(c.Latitude - lat, c.Longitude + lon),
                new Position(c.Latitude + lat, c.Longitude - lon), new Position(c.Latitude + lat, c.Longitude + lon));
            var camera = new CameraPosition(c, Math.Log2(360 / span.LongitudeDegrees));
            this.Animate("camera", _ => { }, length: 300,
                finished: (_, replaced) => { if (!replaced) CameraIdled?.Invoke(this, new CameraIdledEventArgs(camera)); });
        }

        public void SendPinClicked(Pin pin) => PinClicked?.Invoke(this, new PinClickedEventArgs(pin));

        public void SendMapClicked() => MapClicked?.Invoke(this, new MapClickedEventArgs());
    }
}

namespace Xamarin.Forms.GoogleMaps.Clustering
{
    using System.Collections.Generic;

    public enum ClusterAlgorithm { GridBasedClustering }

    public class ClusterOptions
    {
        public ClusterAlgorithm Algorithm { get; set; }
        public bool AutoClusterAfterAddingPin { get; set; } = true;
        Dictionary<int, Color> buckets = new Dictionary<int, Color>();
        public void SetBuckets(Dictionary<int, Color> buckets) => this.buckets = new Dictionary<int, Color>(buckets);
    }

    public class ClusteredMap : Map
    {
        public ClusterOptions ClusterOptions { get; } = new ClusterOptions();

        // Nothing is drawn here, so there are no marker groups to rebuild.
        public void Cluster() { }
    }
}
