// Stand-in for the Xamarin.Forms.GoogleMaps package (not served here): the map's value types,
// pins, shapes and event arguments as plain objects.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() => FormattableString.Invariant($"{Latitude:0.######},{Longitude:0.######}");
    }

    public sealed class Bounds
    {
        public Bounds(Position southWest, Position northEast) => (SouthWest, NorthEast) = (southWest, northEast);

        public Position SouthWest { get; }
        public Position NorthEast { get; }
    }

    public struct Distance
    {
        public Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Kilometers => Meters / 1000;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        const double EarthCircumferenceKm = 2 * Math.PI * 6371;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.99e-6), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.99e-6), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        static double LatitudeCircumferenceKm(Position p) => EarthCircumferenceKm * Math.Cos(p.Latitude * Math.PI / 180.0);

        public Distance Radius => Distance.FromKilometers(Math.Min(
            LatitudeDegrees / 360.0 * EarthCircumferenceKm, LongitudeDegrees / 360.0 * LatitudeCircumferenceKm(Center)) / 2);

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, 2 * radius.Kilometers / EarthCircumferenceKm * 360,
                2 * radius.Kilometers / LatitudeCircumferenceKm(center) * 360);
        }
    }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string bundleName) => BundleName = bundleName;

        public string BundleName { get; }
        public override string ToString() => BundleName;
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string bundleName) => new BitmapDescriptor(bundleName);
    }

    /// <summary>
    /// Pin is a plain class in this stub, so setting Position, Label or Icon after the pin is on a
    /// map raises no property change. In the package, Pin is a bindable object, and such changes
    /// reach the map.
    /// </summary>
    public sealed class Pin
    {
        public Position Position { get; set; }
        public string Label { get; set; }
        public BitmapDescriptor Icon { get; set; }
        public object Tag { get; set; }
    }

    public sealed class Polygon
    {
        public IList<Position> Positions { get; } = new List<Position>();
        public Color FillColor { get; set; } = Color.Blue;
        public Color StrokeColor { get; set; } = Color.Blue;
        public float StrokeWidth { get; set; } = 1f;
        public object Tag { get; set; }
    }

    public sealed class Polyline
    {
        public IList<Position> Positions { get; } = new List<Position>();
        public Color StrokeColor { get; set; } = Color.Blue;
        public float StrokeWidth { get; set; } = 1f;
        public object Tag { get; set; }
    }

    public sealed class UiSettings
    {
        public bool ZoomControlsEnabled { get; set; } = true;
    }

    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom) => (Target, Zoom) = (target, zoom);

        public Position Target { get; }
        public double Zoom { get; }
    }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(Position position, double? zoom, CameraPosition cameraPosition)
            => (Position, Zoom, CameraPosition) = (position, zoom, cameraPosition);

        public Position Position { get; }
        public double? Zoom { get; }
        public CameraPosition CameraPosition { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPosition(Position position) => new CameraUpdate(position, null, null);
        public static CameraUpdate NewPositionZoom(Position position, double zoom) => new CameraUpdate(position, zoom, null);
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(cameraPosition.Target, cameraPosition.Zoom, cameraPosition);
    }

    public enum AnimationStatus { Canceled, Finished }

    public sealed class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position point) => Point = point;
        public Position Point { get; }
    }

    public sealed class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin) => Pin = pin;
        public Pin Pin { get; }
        public bool Handled { get; set; }
    }

    public sealed class SelectedPinChangedEventArgs : EventArgs
    {
        public SelectedPinChangedEventArgs(Pin selectedPin) => SelectedPin = selectedPin;
        public Pin SelectedPin { get; }
    }

    public sealed class CameraMoveStartedEventArgs : EventArgs
    {
        public CameraMoveStartedEventArgs(bool isGesture) => IsGesture = isGesture;
        public bool IsGesture { get; }
    }

    public sealed class CameraIdledEventArgs : EventArgs
    {
        public CameraIdledEventArgs(CameraPosition position) => Position = position;
        public CameraPosition Position { get; }
    }
}
