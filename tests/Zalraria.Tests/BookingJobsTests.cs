/*
 * The tests start from a signed-in session, either plain or from Booked, which books scooter 1212
 * at the Catedral station. They then check the booking's countdown, its cancelling, the start of a
 * ride and a pending charge. Each command's screen text is asserted, and the rider's Booking, Ride
 * and PendingCharge are read through app.Ana() to confirm the server state.
 */
using System;
using Xunit;

namespace Zalraria.Tests
{
    public class BookingJobsTests
    {
        /// <summary>
        /// Books scooter 1212 from the station list, then "wait 1" lets the map move to the "Tu
        /// scooter te espera" state before the caller looks at it.
        /// </summary>
        static AppSession Booked()
        {
            var app = Signed.In();
            app.Run("tap Estación Catedral");
            app.Run("tap Clásico 1212");
            app.Run("tap Reservar");
            app.Run("wait 1");
            return app;
        }

        [Fact] // 32
        public void BookingShowsTheCountdownTheRouteAndOnlyTheBookedScooter()
        {
            using var app = Booked();
            // Screen is the last screen the session rendered; reading it runs no command.
            var s = app.Screen;
            Assert.Contains("\"Tu scooter te espera\"", s);
            Assert.Contains("Reservación vence en 10 min", s);
            Assert.Contains("route 19.4326,-99.1332", s);
            Assert.Contains("pin Clásico 1212", s);
            Assert.DoesNotContain("pin Clásico 1201", s);
            // The label "Clásico 1212" belongs to the scooter with id 212.
            Assert.Equal(212, app.Ana().Booking.ScooterId);
        }

        [Fact] // 33
        public void ABookingIsCancelledWithTwoTapsOrWhenItsTimeEnds()
        {
            using var app = Booked();
            // The first tap on the countdown only turns it into a "¿Cancelar reservación?" button;
            // tapping that button cancels.
            Assert.Contains("¿Cancelar reservación?", app.Run("tap Reservación vence"));
            Assert.Contains("toast: Listo. Ya puedes seleccionar otro scooter :)", app.Run("tap ¿Cancelar reservación?"));
            Assert.Null(app.Ana().Booking);

            app.Run("tap Estación Catedral");
            app.Run("tap Clásico 1212");
            app.Run("tap Reservar");
            // Moves the booking's start back 597 seconds, so 3 of the 600 seconds in the 10-minute
            // window are left. The countdown shows this as "1 min", and "wait 5" runs past the
            // end, so the booking expires on its own.
            lock (app.State) app.Ana().Booking.From = DateTime.Now.AddSeconds(3 - 600);
            Assert.Contains("Reservación vence en 1 min", app.Run("tap Actualizar estado"));
            Assert.Contains("toast: Listo. Ya puedes seleccionar otro scooter :)", app.Run("wait 5"));
            Assert.Null(app.Ana().Booking);
        }

        [Fact] // 34, from a selected scooter with the distance and accuracy confirms, by a rider with no rides
        public void ARideStartsFromASelectedScooter()
        {
            // Clearing Rides makes this the rider's first ride, which is when the preauthorization
            // notice appears.
            using var app = Signed.In(st => st.Rides.Clear());
            app.Run("tap Clásico 1201");
            // From the default GPS position the scooter is 214 m away, so starting asks for
            // confirmation first.
            Assert.Contains("Tu scooter está a 214 metros de ti.", app.Run("tap Iniciar viaje"));
            app.Run("answer Cancelar inicio");
            Assert.Null(app.Ana().Ride);
            // The third gps value gives a poor accuracy, so the next start asks about GPS
            // precision instead of the distance.
            app.Run("gps 19.4312 -99.1318 250");
            Assert.Contains("El gps de tu movil no obtiene una posición precisa.", app.Run("tap Iniciar viaje"));
            Assert.Contains("Validamos tu método de pago con una preautorización de hasta $200 pesos", app.Run("answer Iniciar sin encender"));
            var s = app.Run("answer OK");
            Assert.Contains("\"Viajando\"", s);
            Assert.Contains("[Encender]", s);
            Assert.Contains("Estás viajando en el Clásico 1201", s);
            Assert.Equal(201, app.Ana().Ride.ScooterId);
        }

        [Fact] // 34, from a booking
        public void ARideStartsFromABooking()
        {
            using var app = Booked();
            // Standing next to the booked scooter with no accuracy value, the ride starts with no
            // dialog, and the booking is turned into the ride.
            app.Run("gps 19.434 -99.1325");
            var s = app.Run("tap Iniciar viaje");
            Assert.Contains("\"Viajando\"", s);
            Assert.Null(app.Ana().Booking);
            Assert.Equal(212, app.Ana().Ride.ScooterId);
        }

        [Fact] // 35
        public void APendingChargeIsApprovedFromTheBooking()
        {
            using var app = Signed.In();
            // Client "1001" is the signed-in rider, so the pending charge blocks that rider's next
            // booking.
            lock (app.State) app.State.SetPendingCharge("1001", "Tienes un cobro pendiente de $35.");
            app.Run("tap Clásico 1201");
            // The sheet is titled with the server's message (DialogService passes it as the title).
            Assert.Contains("-- dialog: Tienes un cobro pendiente de $35. [Aprobar] [Más info] [Cancelar]", app.Run("tap Reservar"));
            Assert.Contains("toast: ¡Genial! El cobro se realizó con éxito.", app.Run("answer Aprobar"));
            // Approving the charge clears it but does not also make the booking that was
            // interrupted.
            Assert.Null(app.Ana().PendingCharge);
            Assert.Null(app.Ana().Booking);
        }
    }
}
