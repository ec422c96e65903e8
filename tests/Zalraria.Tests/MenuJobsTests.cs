/*
 * Drives a signed-in or guest app session through text commands (tap, type, answer, menu, back)
 * and checks the screen text that each Run call returns. The tests cover the update prompt,
 * logout, the side menu, ride history, profile editing and the insurance call. Sessions come from
 * new AppSession() for a fresh start or from Signed.In() for the seeded user, and each is disposed
 * at the end of its test. Server state is read or changed only inside lock(app.State), so a check
 * never interleaves with the session's own requests.
 */
using System;
using Xunit;

namespace Zalraria.Tests
{
    /// <summary>Jobs 20–21 and 46–51: the update prompt, logging out, the side menu and the account screens.</summary>
    public class MenuJobsTests
    {
        [Fact]
        public void Job20_AnOlderAppOffersTheStoreAndTheCurrentOneGoesStraightToTheMap()
        {
            using (var app = new AppSession())
            {
                // The default session reports an app version older than required, so signing in
                // shows the update dialog. Answering OK opens the store page in the browser, shows
                // the redirect toast and still continues to the map.
                Assert.Contains("Tienes una versión pasada de tu app.", app.SignIn());
                var screen = app.Run("answer OK");
                Assert.Contains("Navegador: https://play.google.com/store/apps/details?id=com.example.scooters", screen);
                Assert.Contains("-- toast: Redireccionando a Play Store...", screen);
                Assert.Contains("== MainMapView", screen);
            }
            // Passing appVersion makes the session report a current version, so SignIn goes
            // straight to the map with no dialog at all.
            using (var current = new AppSession(appVersion: "3.4.0"))
            {
                var screen = current.SignIn();
                Assert.DoesNotContain("-- dialog", screen);
                Assert.Contains("== MainMapView", screen);
            }
        }

        [Fact]
        public void Job21_LogoutFromTheMenuAndAnExpiredSessionBothEndOnHome()
        {
            using var app = Signed.In();
            app.Run("menu");
            Assert.Contains("== HomeView", app.Run("tap Cerrar sesión"));
            // After the logout the test signs in again and dismisses the dialog that follows with
            // Cancelar, which leaves it on a signed-in screen.
            app.SignIn();
            app.Run("answer Cancelar");
            // Clearing every server token turns the session into an expired one. The next request
            // that needs it, opening Mis viajes, then ends on HomeView instead of the ride list.
            lock (app.State) app.State.Tokens.Clear();
            app.Run("menu");
            Assert.Contains("== HomeView", app.Run("tap Mis viajes"));
        }

        [Fact]
        public void Job46_TheMenuShowsTheItemsOfACompleteUserAndOpensAGroup()
        {
            using var app = Signed.In();
            var menu = app.Run("menu");
            // These are the items for a user whose registration is complete; V1.0.0 is the version
            // label shown in the menu.
            foreach (var item in new[] { "Mis viajes", "Pago", "Cómo usar", "Viajes Gratis", "Ayuda", "Llamar al seguro", "Cerrar sesión", "V1.0.0" })
                Assert.Contains(item, menu);
            // Viajes Gratis is a group: tapping it opens an OptionsView that lists its entries,
            // and tapping one of those opens that entry's own screen.
            var screen = app.Run("tap Viajes Gratis");
            Assert.Contains("== OptionsView \"Viajes Gratis\"", screen);
            Assert.Contains("* Mi Ecocash", screen);
            Assert.Contains("* Promociones", screen);
            Assert.Contains("== PromocodeView", app.Run("tap Promociones"));
        }

        [Fact]
        public void Job46_AnIncompleteUserOnlyGetsCompletarRegistro()
        {
            // The callback changes the seeded state before sign-in. Clearing License on user 1001
            // leaves the registration incomplete, and the menu then offers Completar registro
            // instead of the full item list.
            using var app = Signed.In(st => st.ById("1001").License = false);
            var menu = app.Run("menu");
            Assert.Contains("Completar registro", menu);
            Assert.DoesNotContain("Mis viajes", menu);
        }

        [Fact]
        public void Job46_AGuestGetsHomeHowToAndLegal()
        {
            using var app = new AppSession();
            // A guest is made without ever signing in: start the phone sign-in, go back to the
            // previous version, open the map and cancel the registration prompt.
            app.Run("tap Ingresa tu celular");
            app.Run("tap Regresar a la versión anterior");
            app.Run("tap Ver Mapa");
            Assert.Contains("Regístrate para tomar tu scooter", app.Run("answer Cancelar"));
            var menu = app.Run("menu");
            Assert.Contains("Regresar al inicio", menu);
            Assert.DoesNotContain("Mis viajes", menu);
            var screen = app.Run("tap Cómo usar");
            Assert.Contains("* FAQ", screen);
            Assert.DoesNotContain("Agendar clase de manejo", screen);
            // Tapping an item leaves the menu, so the test goes back and opens the menu again
            // before tapping Legal.
            app.Run("back");
            app.Run("menu");
            Assert.Contains("* Aviso de privacidad", app.Run("tap Legal"));
        }

        [Fact]
        public void Job47And48_RideHistoryGroupedByDateOpensARideWithItsFareBreakdown()
        {
            using var app = Signed.In();
            app.Run("menu");
            var list = app.Run("tap Mis viajes");
            Assert.Contains("== RideListView \"Mis viajes\"", list);
            // The date headings are computed from DateTime.Today in dd/MM/yyyy form, so the check
            // holds on whatever day the test runs.
            Assert.Contains(DateTime.Today.AddDays(-2).ToString("dd/MM/yyyy"), list);
            Assert.Contains(DateTime.Today.AddDays(-6).ToString("dd/MM/yyyy"), list);
            Assert.Contains("* Francisco I. Madero 20 | Francisco I. Madero 40, Centro | $15", list);   // a ride from the zone has its origin
            // A ride is opened by tapping its destination text. Its details show the breakdown
            // rows, such as the first ten minutes at 15, an amount of $25 and a map image.
            var screen = app.Run("tap Plaza de la Constitución s/n, Centro");
            Assert.Contains("== RideDetailsView", screen);
            Assert.Contains("Desglose", screen);
            Assert.Contains("* Primeros 10 min | 15", screen);
            Assert.Contains("$25", screen);
            Assert.Contains("image https://api.mapbox.com/", screen);
        }

        [Fact]
        public void Job49And50_ProfileEditAndPasswordChange()
        {
            using var app = Signed.In();
            app.Run("menu");
            Assert.Contains("entry Apellidos = López Ríos", app.Run("tap Mis Datos"));
            // A change to the postal code alone is sent too.
            app.Run("tap IcEdit");
            // Labels that contain spaces are quoted in the type command; single-word labels such
            // as Apellidos are not.
            app.Run("type \"Código postal\" 06010");
            Assert.Contains("-- toast: Datos actualizados correctamente", app.Run("tap IcSave"));
            lock (app.State) Assert.Equal("06010", app.Ana().Invoice["zipCode"]);
            app.Run("tap IcEdit");
            app.Run("type Apellidos López García");
            Assert.Contains("-- toast: Datos actualizados correctamente", app.Run("tap IcSave"));
            lock (app.State) Assert.Equal("López García", app.Ana().LastName);

            app.Run("tap IcEdit");
            // The password checks run in order. First the two entries must match, and abc against
            // abd fails. Then the new password must meet the requirements, which the three-letter
            // abc does not. Only Scooter2025 passes both checks and is stored.
            app.Run("type \"Nueva contraseña\" abc");
            app.Run("type \"Confirma tu contraseña\" abd");
            Assert.Contains("Tu nueva contraseña no coincide", app.Run("tap Guardar"));
            // Each refusal is a dialog that has to be answered before the next input is typed.
            app.Run("answer OK");
            app.Run("type \"Confirma tu contraseña\" abc");
            Assert.Contains("Tu contraseña no cumple con los requerimientos necesarios.", app.Run("tap Guardar"));
            app.Run("answer OK");
            app.Run("type \"Nueva contraseña\" Scooter2025");
            app.Run("type \"Confirma tu contraseña\" Scooter2025");
            Assert.Contains("-- toast: Contraseña actualizada correctamente.", app.Run("tap Guardar"));
            lock (app.State) Assert.Equal("Scooter2025", app.Ana().Password);
        }

        [Fact]
        public void Job51_CallInsuranceDialsTheInsuranceLine()
        {
            using var app = Signed.In();
            app.Run("menu");
            // The insurance item dials the insurance line, and the screen text reports the number
            // being called.
            Assert.Contains("llamando a 5500000000", app.Run("tap Llamar al seguro"));
        }
    }
}
