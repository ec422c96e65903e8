/*
 * Each test starts signed in through Signed.In, which can change the seeded state first or set the
 * GPS fix, and checks how the main map renders scooters, stations, zones and the status bar.
 * Server state is changed under lock on app.State between commands, and a refresh or drag then
 * shows how the map reloads.
 */
using System;
using Xunit;
using Zalraria.Server;

namespace Zalraria.Tests
{
    public class MapJobsTests
    {
        [Fact] // 22
        public void TheMapShowsScootersStationsZonesAndTheNearestScooter()
        {
            // The gps argument uses the same "lat lng" form as the "gps" command; this point is
            // where scooter 1201 stands.
            using var app = Signed.In(gps: "19.4312 -99.1318");
            var s = app.Screen;
            Assert.Contains("== MainMapView \"Elige tu scooter\"", s);
            Assert.Contains("pin Clásico 1204", s);
            Assert.Contains("pin Estación Catedral", s);
            // Zones are drawn as polygons, here shown by one of their vertices.
            Assert.Contains("polygon 19.427,-99.144", s);
            Assert.Contains("Scooter más cercano", s);
            // Scooter 1201 stands at the GPS fix itself, so it is the nearest scooter.
            Assert.Contains("Clásico 1201", s);
        }

        [Fact] // 23
        public void RefreshReloadsThePinsFromTheServer()
        {
            using var app = Signed.In(gps: "off"); // the default map centre
            Assert.Contains("pin Clásico 1205", app.Screen);
            // With GPS off, refreshing gives a location toast and the map is not reloaded.
            Assert.Contains("toast: Revisa que tengas activados los Servicios de Ubicación.", app.Run("tap Actualizar estado"));
            // Giving scooter 205 a holder makes it unavailable, so the next refresh drops its pin.
            lock (app.State) app.State.Get(205).Holder = "otro";
            app.Run("gps 19.4326 -99.1332");
            var s = app.Run("tap Actualizar estado");
            Assert.Contains("\"Elige tu scooter\"", s);
            Assert.DoesNotContain("pin Clásico 1205", s);
            Assert.DoesNotContain("pin Pins/ic_charging_station", s); // a zone is no pin
        }

        [Fact] // 24
        public void FindMyScooterSelectsTheNearestOneOrAsksForLocation()
        {
            using var app = Signed.In();
            // From this point scooter 1204 is the nearest, not 1201.
            app.Run("gps 19.4362 -99.1338");
            var s = app.Run("tap IcFindScooter");
            Assert.Contains("Scooter más cercano", s);
            Assert.Contains("Clásico 1204", s);
            app.Run("gps off");
            Assert.Contains("toast: Activa los Servicios de Ubicación para encontrar tu scooter más cercano.", app.Run("tap IcFindScooter"));
        }

        [Fact] // 25
        public void DraggingTheMapFarLoadsThePinsAroundTheNewCentre()
        {
            // Moving scooter 205 to about 19.52, -99.21 puts it outside the pins loaded around the
            // starting centre.
            using var app = Signed.In(st => (st.Get(205).Lat, st.Get(205).Lng) = (19.52, -99.21));
            Assert.DoesNotContain("pin Clásico 1205", app.Screen);
            // The map is dragged to a point next to it, and "wait 1" lets the pins around the new
            // centre load.
            app.Run("drag 19.5202 -99.2102");
            var s = app.Run("wait 1");
            Assert.Contains("pin Clásico 1205", s);
            // A drag loads pins without choosing a nearest scooter.
            Assert.DoesNotContain("Scooter más cercano", s);
        }

        [Fact] // 26
        public void APinTapShowsTheScootersDetails()
        {
            using var app = Signed.In();
            var s = app.Run("tap Clásico 1201");
            foreach (var text in new[] { "Individual", "Clásico 1201", "24 km • 80%", "19.43120, -99.13180", "0.2 km", "[Reservar]", "[Iniciar viaje]" })
                Assert.Contains(text, s);
        }

        [Fact] // 27
        public void AStationListsItsScootersAndAClosedOneSaysSo()
        {
            using var app = Signed.In();
            var s = app.Run("tap Estación Catedral");
            // A station row lists the scooter's name, battery image, range and charge.
            Assert.Contains("* Clásico 1212 | image ic_battery_green | 15 km | 60%", s);
            s = app.Run("tap Clásico 1212");
            Assert.Contains("15 km • 60%", s);
            Assert.Contains("[Reservar]", s);
            // A closed station gives only a toast, with no scooter list.
            Assert.Contains("toast: Estación cerrada.", app.Run("tap Estación Bellas Artes"));
        }

        [Fact] // 28, and 32's unfinished sign-up
        public void TheStatusBarAndBookingLeadToTheUnfinishedSignup()
        {
            // Clearing both ID photos leaves the sign-up unfinished, which shows in the status bar
            // and blocks booking.
            using var app = Signed.In(st => st.ById("1001").License = st.ById("1001").Selfie = false);
            Assert.Contains("Completa tu registro para tomar tu scooter", app.Screen);
            app.Run("tap Clásico 1201");
            Assert.Contains("Para poder usar tu scooter, necesitas completar tu registro.", app.Run("tap Reservar"));
            // "Completar registro" leaves the map for the sign-up steps, and no booking is made.
            Assert.DoesNotContain("== MainMapView", app.Run("answer Completar registro"));
            Assert.Null(app.Ana().Booking);
        }

        [Fact] // 29
        public void TheInfoIconOpensTheExplorePopup()
        {
            using var app = Signed.In();
            var s = app.Run("tap IcInfo");
            Assert.Contains("-- popup PopupPageView", s);
            Assert.Contains("explora_01.png", s);
        }

        [Fact] // 30
        public void HowToUsePlaysTheNineScenes()
        {
            using var app = Signed.In();
            Assert.Contains("animación escena1.json (en curso)", app.Run("tap Cómo usar"));
            // The first screen is scene 1; taps i = 2 to 8 show scenes 2 to 8, and the next tap
            // reaches scene 9, the last.
            for (int i = 2; i < 9; i++) Assert.Contains($"animación escena{i}.json", app.Run("tap Siguiente"));
            var s = app.Run("tap Siguiente");
            Assert.Contains("animación escena9.json", s);
            Assert.Contains("[Reiniciar]", s);
            Assert.Contains("== MainMapView", app.Run("tap Cerrar"));
        }

        [Fact] // 31
        public void TheFirstTourShowsOnceAndIsSaved()
        {
            // With TourCompleted false, the tour popup opens over the first map.
            using var app = Signed.In(st => st.ById("1001").TourCompleted = false);
            Assert.Contains("tour_01.png", app.Screen);
            app.Run("tap icClosePopup");
            // "wait 1" gives the save time to finish before TourCompleted is read.
            app.Run("wait 1");
            Assert.True(app.Ana().TourCompleted);
            // Not again in the same session: a booking cancelled brings the map back without it.
            app.Run("tap Estación Catedral");
            app.Run("tap Clásico 1212");
            app.Run("tap Reservar");
            app.Run("tap Reservación vence");
            // Both screens are joined, so the tour must be absent from the cancel result and from
            // the one after the wait.
            Assert.DoesNotContain("tour_01.png", app.Run("tap ¿Cancelar reservación?") + app.Run("wait 1"));
        }
    }
}
