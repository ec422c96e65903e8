/*
 * Drives a map page: while the page is visible it listens on MessagingCenter for polygon sets,
 * route points and camera requests, and applies each one to the map on the main thread. It also
 * passes appearing and disappearing events to the binding context when that object implements the
 * matching handler interface. Subscriptions are made on appearing and removed on disappearing, so
 * the map only reacts to messages while it is on screen.
 */
using Zalraria.Helpers;
using Zalraria.Models;
using Zalraria.Services.Location;
using Zalraria.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Zalraria.Views
{
    public partial class MainMapView : ContentPage
    {
        public MainMapView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The message subscriptions come before the view-model call, so any polygons, route or
        /// centre request sent while the view model loads are already handled. The safe-area
        /// padding is applied only after that await finishes.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            StatusBarHelper.Instance.MakeTranslucentStatusBar(false);
            StatusBarHelper.Instance.MakeTraslucentNavigation(false);

            this.Map.UiSettings.ZoomControlsEnabled = false;

            MessagingCenter.Subscribe<IEnumerable<MapFeature>>(this, "MapPolygonsLoaded", OnMapPolygonsLoaded);
            MessagingCenter.Subscribe<IEnumerable<ILocation>>(this, "RouteToScooterLoaded", OnRouteToScooterUpdated);
            MessagingCenter.Subscribe<MoveMapRequest>(this, "UpdateMapCenter", OnUpdateMapCenter);

            if (this.BindingContext is IHandleViewAppearing appearedVm)
            {
                await appearedVm.OnViewAppearingAsync(this);
            }

            // On iOS, other code can re-run the view-model appearing or disappearing hooks by
            // sending these string messages. The string payload is ignored by both handlers.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Subscribe<string>(this, "IOS_OnViewAppearing", async (obj) =>
                {
                    await IOS_OnViewAppearing(obj);
                });

                MessagingCenter.Subscribe<string>(this, "iOS_OnViewDisappearing", async (obj) =>
                {
                    await IOS_OnViewDisappearing(obj);
                });
            }

            PageHelper.SetSafeInsets(this, ScooterSelectedView, PageHelper.SpacingType.Padding);
            PageHelper.SetSafeInsets(this, StationSelectedView, PageHelper.SpacingType.Padding);
            PageHelper.SetSafeInsets(this, ScooterBookedView, PageHelper.SpacingType.Padding);
            PageHelper.SetSafeInsets(this, ScooterOnRideView.ViewScooterOnRide, PageHelper.SpacingType.Padding);
            PageHelper.SetSafeInsets(this, ScooterAtDestinationView, PageHelper.SpacingType.Padding);
            PageHelper.SetSafeInsets(this, ScooterBarView, PageHelper.SpacingType.Padding);
        }

        /// <summary>
        /// Does nothing when the binding context does not implement IHandleViewAppearing.
        /// </summary>
        async Task IOS_OnViewAppearing(string arg1)
        {
            if (this.BindingContext is IHandleViewAppearing appearedVm)
            {
                await appearedVm.OnViewAppearingAsync(this);
            }
        }

        async Task IOS_OnViewDisappearing(string arg1)
        {
            if (this.BindingContext is IHandleViewDisappearing disappearingVm)
            {
                await disappearingVm.OnViewDisappearingAsync(this);
            }
        }

        /// <summary>
        /// Marshals to the UI thread because the message may be published from a background thread.
        /// </summary>
        void OnUpdateMapCenter(MoveMapRequest request)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var location = new Position(request.Location.Latitude, request.Location.Longitude);

                // When a radius is given, the map jumps straight to a region of that many meters
                // around the point. For example, a radius of 500 shows a 500 m span with no
                // animation. When the radius is null, the camera is animated to the point instead.
                if (request.Radius != null)
                {
                    this.Map.MoveToRegion(MapSpan.FromCenterAndRadius(location, Distance.FromMeters(request.Radius.Value)));
                }
                else
                {
                    this.Map.AnimateCamera(CameraUpdateFactory.NewPosition(location));
                }
            });
        }

        void OnMapPolygonsLoaded(IEnumerable<MapFeature> polygons)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Style values are passed through unchanged to the DrawMapPolygons extension.
                this.Map.DrawMapPolygons(polygons, "7FCCCCCC", "C9CAE4", 3);
            });
        }

        void OnRouteToScooterUpdated(IEnumerable<ILocation> points)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.Map.DrawRoutePolyline(points);
            });
        }

        /// <summary>
        /// Unsubscribing first stops message handlers from touching the map while the view model's
        /// disappearing logic runs.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<IEnumerable<MapFeature>>(this, "MapPolygonsLoaded");
            MessagingCenter.Unsubscribe<IEnumerable<ILocation>>(this, "RouteToScooterLoaded");
            MessagingCenter.Unsubscribe<MoveMapRequest>(this, "UpdateMapCenter");

            if (this.BindingContext is IHandleViewDisappearing disappearedVm)
            {
                await disappearedVm.OnViewDisappearingAsync(this);
            }

            // Each key must match its Subscribe call exactly, including case, or the handler stays
            // registered.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Unsubscribe<string>(this, "IOS_OnViewAppearing");
                MessagingCenter.Unsubscribe<string>(this, "iOS_OnViewDisappearing");
            }
        }
    }
}
