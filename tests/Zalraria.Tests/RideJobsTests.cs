/*
 * Plays out rides on seeded scooters: starting one, switching it on and off, the leg-cover tip,
 * the collapsible panel, reaching a finish zone, the parking photo, finishing and rating. Ride
 * signs in at a chosen GPS position, taps the scooter and starts the ride. ToPhoto builds on Ride
 * up to the parking photo, so each test begins at the stage it needs. With 1202 the ride switches
 * the scooter on directly, while 1201 leads to the manual confirmation path.
 */
using System.Linq;
using Xunit;

namespace Zalraria.Tests
{
    /// <summary>Jobs 36–45: riding, finishing and rating a ride started from the app's start.</summary>
    public class RideJobsTests
    {
        /// <summary>Signs in as the seeded user, walks to the scooter and starts a ride on it.</summary>
        static AppSession Ride(string scooter, string gps)
        {
            // The gps string is "latitude longitude" and places the rider before sign-in, which
            // decides the scooters and zones around them.
            var app = Signed.In(gps: gps);
            app.Run("tap Clásico " + scooter);
            app.Run("tap Iniciar viaje");
            // Starting the ride completes asynchronously; the two-second wait lets the ride screen
            // appear before the caller checks it.
            app.Run("wait 2");
            return app;
        }

        static string Ignition(AppSession app, int number)
        {
            // First throws if no feature has that number, so a missing scooter fails the test
            // here.
            lock (app.State) return app.State.Features.First(f => f.Number == number).Ignition;
        }

        /// <summary>Rides 1202 and takes the parking photo, which leaves the destination choice.</summary>
        static AppSession ToPhoto()
        {
            var app = Ride("1202", "19.4341 -99.13");
            // The scooter is switched off first, because finishing is offered only after a stop.
            app.Run("tap Apagar");
            app.Run("tap Ir a terminar");
            app.Run("tap Abrir cámara");
            return app;
        }

        [Fact]
        public void Job36_TurnsTheScooterOnNearItAndByTheButton()
        {
            using var app = Ride("1202", "19.4341 -99.13");
            Assert.Contains("== MainMapView \"Viajando\"", app.Screen);
            Assert.Contains("[Apagar]", app.Screen);
            Assert.Equal("poweredOn", Ignition(app, 1202));
            app.Run("tap Apagar");
            // Encender brings the Apagar button back, and the server state returns to poweredOn.
            Assert.Contains("[Apagar]", app.Run("tap Encender"));
            Assert.Equal("poweredOn", Ignition(app, 1202));
        }

        [Fact]
        public void Job37_MakeAStopTurnsItOffAndOffersToFinish()
        {
            using var app = Ride("1202", "19.4341 -99.13");
            // A third gps value of 300 makes the position unusable, so the stop fails with the
            // location dialog. Setting gps again with only two values lets the stop go through.
            app.Run("gps 19.4341 -99.13 300");
            Assert.Contains("Tu ubicación — Tuvimos problemas para obtener tu ubicación.", app.Run("tap Apagar"));
            app.Run("answer OK");
            app.Run("gps 19.4341 -99.13");
            var screen = app.Run("tap Apagar");
            Assert.Contains("[Encender]", screen);
            Assert.Contains("[Ir a terminar]", screen);
            Assert.Equal("poweredOff", Ignition(app, 1202));
        }

        [Fact]
        public void Job38_NoBluetoothAsksToConfirmAndBlocksTheFinishUntilConfirmed()
        {
            using var app = Ride("1201", "19.4312 -99.1318");
            // For scooter 1201 the ride opens on a confirmation that asks the rider whether the
            // scooter is on.
            Assert.Contains("Confirmación requerida", app.Screen);
            Assert.Contains("[Sí, scooter encendido]", app.Screen);
            // Dismissing the confirmation with back leaves the state unconfirmed, and finishing is
            // then refused.
            app.Run("back");
            Assert.Contains("Confirma que el scooter está apagado.", app.Run("tap Ir a terminar"));
            app.Run("answer OK");
            // Encender reports that Bluetooth LE is unsupported and offers Reintentar, while
            // confirming by hand shows Apagar at once.
            var screen = app.Run("tap Encender");
            Assert.Contains("-- toast: Tu teléfono no soporta Bluetooth LE.", screen);
            Assert.Contains("[Reintentar]", screen);
            Assert.Contains("[Apagar]", app.Run("tap Sí, scooter encendido"));
            // The confirmation reaches the server in the background; a loaded machine takes longer.
            for (var i = 0; i < 10 && Ignition(app, 1201) != "poweredOn"; i++) app.Run("wait 1");
            // At most ten one-second waits happen before this final check fails the test.
            Assert.Equal("poweredOn", Ignition(app, 1201));
        }

        [Fact]
        public void Job39_ShowsHowToUseTheLegCover()
        {
            using var app = Ride("1202", "19.4341 -99.13");
            Assert.Contains("Scooter con cubre piernas", app.Screen);
            Assert.Contains("image leg_cover_01.png", app.Run("tap Ver más"));
        }

        [Fact]
        public void Job40_CollapsesAndExpandsTheRidePanel()
        {
            using var app = Ride("1202", "19.4341 -99.13");
            // The arrow toggles the panel. The first tap hides the controls but keeps the
            // scooter's name, and the second tap shows the controls again.
            var collapsed = app.Run("tap ic_arrow_down_gray");
            Assert.DoesNotContain("[Apagar]", collapsed);
            Assert.Contains("Clásico 1202", collapsed);
            Assert.Contains("[Apagar]", app.Run("tap ic_arrow_down_gray"));
        }

        [Fact]
        public void Job41_GoToFinishFindsTheZoneOrSaysItIsOutside()
        {
            using (var app = Ride("1202", "19.4341 -99.13"))
            {
                app.Run("tap Apagar");
                Assert.Contains("== DescriptionTakePhotoView \"Termina tu viaje\"", app.Run("tap Ir a terminar"));
            }
            using (var app = Ride("1202", "19.4341 -99.13"))
            {
                // The scooter goes where its rider goes; one stop far away.
                app.Run("gps 19.45 -99.11");
                app.Run("tap Apagar");
                Assert.Contains("Fuera de Zona Zalraria — Acércate a una Estación o Zona Zalraria", app.Run("tap Ir a terminar"));
            }
        }

        [Fact]
        public void Job42_TakesTheParkingPhoto()
        {
            using var app = ToPhoto();
            Assert.Contains("== FinishRideTakePhotoView", app.Screen);
            Assert.Contains("image StreamImageSource", app.Screen);
            Assert.Contains("Zona Zalraria", app.Screen);
            Assert.Contains("[Terminar viaje]", app.Screen);
        }

        [Fact]
        public void Job43_FinishesInTheZoneOrHearsTheStationIsFull()
        {
            using (var app = ToPhoto())
            {
                // Choosing Zona Zalraria as the destination and finishing opens the rating screen
                // and stores the ride's destination.
                app.Run("tap Zona Zalraria");
                Assert.Contains("== RideFeedbackExtendedView \"¿Qué tal tu viaje?\"", app.Run("tap Terminar viaje"));
                lock (app.State) Assert.Equal(301, app.State.Rides.Last().ToId);
            }
            using (var app = Ride("1202", "19.4341 -99.13"))
            {
                // Riding inside the zone shows its parking spots near the scooter (the zone's Mapbox dataset).
                Assert.Contains("pin Donceles esquina República de Brasil @ 19.4345,-99.1352", app.Run("gps 19.4333 -99.137"));
                app.Run("tap Apagar");
                app.Run("tap Ir a terminar");
                // From this position the nearby station is full. Picking Estación and finishing is
                // then refused with the station-full dialog instead of ending the ride.
                Assert.Contains("Estación Madero • Llena", app.Run("tap Abrir cámara"));
                app.Run("tap Estación");
                Assert.Contains("Estación llena — Aplica Bótalo sin costo", app.Run("tap Terminar viaje"));
            }
        }

        [Fact]
        public void Job44_RatesTheRideWithAnIncident()
        {
            using var app = ToPhoto();
            app.Run("tap Zona Zalraria");
            // Enviar starts inactive on the rating screen. Choosing an incident category without a
            // description keeps it inactive.
            Assert.Contains("[Enviar] (inactivo)", app.Run("tap Terminar viaje"));
            app.Run("tap Estrella3");
            app.Run("tap Reportar un problema");
            var blank = app.Run("tap Llantas");
            Assert.Contains("Describe el problema para poder enviarlo.", blank);
            Assert.Contains("[Enviar] (inactivo)", blank);
            // The description field's label names the chosen category, llantas, and it contains
            // spaces, so it is quoted.
            app.Run("type \"Cuéntanos qué pasó: llantas\" Llanta trasera baja");
            var screen = app.Run("tap Enviar");
            Assert.Contains("-- toast: Seguimos trabajando para ganarnos tus 5 estrellas ;)", screen);
            Assert.Contains("== MainMapView \"Elige tu scooter\"", screen);
            Assert.Contains("image IcWoman", app.Run("menu"));
            lock (app.State)
            {
                var ride = app.State.Rides.Last();
                Assert.Equal(3, ride.Rating);
                // Incidents is JSON, so the typed description is looked for in its serialized
                // text.
                Assert.Contains("Llanta trasera baja", ride.Incidents.ToJsonString());
            }
        }

        [Fact]
        public void Job44_TheRideFeedbackNotificationOpensTheRatingAtTheNextStart()
        {
            using var app = Signed.In();
            // The push delivers a RideFeedback notification with an empty JSON payload. It takes
            // effect at the next start, so the session restarts and the dialog that follows is
            // cancelled before the rating screen shows.
            app.Run("push NotificationLinkedView RideFeedback {}");
            app.Restart();
            Assert.Contains("== RideFeedbackExtendedView \"¿Qué tal tu viaje?\"", app.Run("answer Cancelar"));
        }

        [Fact]
        public void Job45_FiveStarsAskForTheStoreReview()
        {
            using var app = ToPhoto();
            app.Run("tap Zona Zalraria");
            app.Run("tap Terminar viaje");
            app.Run("tap Estrella5");
            // Five stars lead to the review question. Rating in the store shows the redirect
            // toast, returns to the map and sets AskedReview on the user.
            Assert.Contains("\"¿Estás disfrutando la app?\"", app.Run("tap Enviar"));
            var screen = app.Run("tap Calificar en Play Store");
            Assert.Contains("-- toast: Redireccionando a Play Store...", screen);
            Assert.Contains("== MainMapView \"Elige tu scooter\"", screen);
            lock (app.State) Assert.True(app.Ana().AskedReview);
        }
    }
}
