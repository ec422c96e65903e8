// Stand-in for the Xamarin.Forms.GoogleMaps package (not served here): the Map control as a plain
// Forms view. The camera moves at once; SendPinClicked/SendMapClicked let the platform stand-in
// play a person's taps.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty MyLocationEnabledProperty =
            BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty SelectedPinProperty =
            BindableProperty.Create(nameof(SelectedPin), typeof(Pin), typeof(Map), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Map)b).SelectedPinChanged?.Invoke(b, new SelectedPinChangedEventArgs((Pin)n)));

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public bool MyLocationEnabled
        {
            get => (bool)GetValue(MyLocationEnabledProperty);
            set => SetValue(MyLocationEnabledProperty, value);
        }

        public Pin SelectedPin
        {
            get => (Pin)GetValue(SelectedPinProperty);
            set => SetValue(SelectedPinProperty, value);
        }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public IList<Polygon> Polygons { get; } = new ObservableCollection<Polygon>();
        public IList<Polyline> Polylines { get; } = new ObservableCollection<Polyline>();
        public UiSettings UiSettings { get; } = new UiSettings();

        /// <summary>Null until the camera first moves, as before the native map reports.</summary>
        public MapSpan VisibleRegion { get; private set; }
        public CameraPosition CameraPosition { get; private set; }

        public event EventHandler<PinClickedEventArgs> PinClicked;
        public event EventHandler<MapClickedEventArgs> MapClicked;
        public event EventHandler<SelectedPinChangedEventArgs> SelectedPinChanged;
        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;
        public event EventHandler<CameraIdledEventArgs> CameraIdled;

        // Degrees of longitude across a phone-wide map (360 dp of 256-dp tiles) at a zoom level.
        static double LongitudeDegreesAt(double zoom) => 360.0 * 360.0 / 256.0 / Math.Pow(2, zoom);
        static double ZoomFor(double longitudeDegrees) => Math.Min(21, Math.Max(2, Math.Log(360.0 * 360.0 / 256.0 / longitudeDegrees, 2)));

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            MoveCamera(new CameraPosition(mapSpan.Center, ZoomFor(mapSpan.LongitudeDegrees)), mapSpan, false);
        }

        public Task<AnimationStatus> AnimateCamera(CameraUpdate cameraUpdate, TimeSpan? duration = null)
        {
            var target = cameraUpdate.CameraPosition
                ?? new CameraPosition(cameraUpdate.Position, cameraUpdate.Zoom ?? CameraPosition?.Zoom ?? 15);
            MoveCamera(target, null, false);
            return Task.FromResult(AnimationStatus.Finished);
        }

        void MoveCamera(CameraPosition position, MapSpan region, bool isGesture)
        {
            var degrees = LongitudeDegreesAt(position.Zoom);
            CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs(isGesture));
            CameraPosition = position;
            VisibleRegion = region ?? new MapSpan(position.Target, degrees * 2, degrees);
            CameraIdled?.Invoke(this, new CameraIdledEventArgs(position));
        }

        /// <summary>A tap on the pin: raises PinClicked and selects the pin unless a handler took it.</summary>
        public bool SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            if (!args.Handled)
                SelectedPin = pin;
            return args.Handled;
        }

        /// <summary>A tap on the map at this point.</summary>
        public void SendMapClicked(Position point) => MapClicked?.Invoke(this, new MapClickedEventArgs(point));

        /// <summary>A person's drag: the camera moves to the target at the current zoom.</summary>
        public void SendCameraMovedByGesture(Position target) => MoveCamera(new CameraPosition(target, CameraPosition?.Zoom ?? 15), null, true);
    }
}
