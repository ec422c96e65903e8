/*
 * Checks the seeded user's payments screen: the plan summary and card list, choosing a default
 * card, deleting cards, adding a card through the form, and opening the payment web pages. Every
 * test starts from OpenPayments, which signs in, can put an extra saved card straight into the
 * server state, and opens Pago from the menu. Card rows are matched as rendered text: brand image,
 * masked number, card type, then CheckboxChecked on the default card, then IcDelete.
 */
using System.Linq;
using Xunit;
using Zalraria.Server;

namespace Zalraria.Tests
{
    /// <summary>Jobs 52–56: payment methods, from the app's start signed in as the seeded user.</summary>
    public class PaymentJobsTests
    {
        /// <summary>
        /// secondCard is a full card number. When it is given, the server state tokenizes it with
        /// expiry 12/2029 and inserts it at index 0. It is then listed before the seeded card but
        /// does not become the default.
        /// </summary>
        static AppSession OpenPayments(string secondCard = null)
        {
            var app = Signed.In();
            // A second card the user saved before (job 55 adds one through the app), listed first.
            if (secondCard != null)
                lock (app.State) app.Ana().Cards.Insert(0, app.State.Tokenize(secondCard, 12, 2029));
            app.Run("menu");
            // This assert fails the helper, and so the calling test, if Pago does not open the
            // payments screen.
            Assert.Contains("== PaymentsView", app.Run("tap Pago"));
            return app;
        }

        [Fact]
        public void Job52_PaymentsShowThePlanAndTheCards()
        {
            using var app = OpenPayments();
            string plan;
            lock (app.State) plan = app.State.Plan(app.Ana()).Name;
            // The plan name is read from the server, so the pattern does not depend on the seeded
            // plan. The cut-off date is matched as two digits, a month word and a year; the
            // doubled braces in the interpolated string become the {4} quantifier.
            Assert.Matches($"Mi plan\\s+{plan}\\s+Ver detalles\\s+Próxima fecha de corte\\s+\\d\\d \\w+ \\d{{4}}", app.Screen);
            Assert.Contains("* image ic_visa | XXXX-1111 | Crédito | image CheckboxChecked | image IcDelete", app.Screen);
            Assert.Contains("[Pagar con Oxxo]", app.Screen);
        }

        [Fact]
        public void Job53_TappingAnotherCardMakesItTheDefault()
        {
            using var app = OpenPayments("5555555555554444");
            // The default card is left as it is: no question.
            Assert.DoesNotContain("-- dialog", app.Run("tap XXXX-1111"));
            // Tapping a card that is not the default asks first. Only answering Sí changes the
            // default, and the checkbox image then moves to that row.
            Assert.Contains("¿Quieres convertir la tarjeta 4444 en predeterminada?", app.Run("tap XXXX-4444"));
            var screen = app.Run("answer Sí");
            Assert.Contains("-- toast: La tarjeta 4444 ahora es tu método de pago predeterminado.", screen);
            Assert.Contains("* image ic_mastercard | XXXX-4444 | Crédito | image CheckboxChecked", screen);
            Assert.Contains("* image ic_visa | XXXX-1111 | Crédito | image IcDelete", screen);
            // Single throws if no card or more than one card is marked default, so this also
            // proves the default is unique.
            lock (app.State) Assert.Equal("4444", app.Ana().Cards.Single(c => c.Default).Last4);
        }

        [Fact]
        public void Job54_DeletingACardAndNeverTheLastOne()
        {
            using var app = OpenPayments("5555555555554444");
            // The default card (made so by job 53) is refused.
            app.Run("tap XXXX-4444");
            app.Run("answer Sí");
            Assert.Contains("Selecciona otra tarjeta como predeterminada antes de borrar la actual.", app.Run("tap IcDelete"));
            app.Run("answer OK");
            // Moving the default back to 1111 makes the 4444 card deletable. Deleting it then asks
            // for confirmation, naming its last four digits.
            app.Run("tap XXXX-1111");
            app.Run("answer Sí");
            Assert.Contains("¿Estás seguro de borrar la tarjeta 4444?", app.Run("tap IcDelete"));
            var screen = app.Run("answer Sí");
            Assert.Contains("-- toast: Método de pago actualizado.", screen);
            Assert.DoesNotContain("XXXX-4444", screen);
            lock (app.State) Assert.Equal("1111", app.Ana().Cards.Single().Last4);

            // With one card left, deleting it is refused even though no other card could take its
            // place.
            Assert.Contains("Es necesario que tengas al menos un método de pago registrado.", app.Run("tap IcDelete"));
        }

        [Fact]
        public void Job55_AddingACardChecksItTokenisesItAndListsIt()
        {
            using var app = OpenPayments();
            app.Run("tap Agregar tarjeta");
            // Validation runs one field at a time in this order: the card number (a five-digit
            // number is invalid), a two-digit expiry month, then the CVV. Each error dialog has to
            // be answered with OK before the next try.
            app.Run("type Número de tarjeta 55555");
            Assert.Contains("Dato inválido — El número de tarjeta es inválido.", app.Run("tap Guardar tarjeta"));
            app.Run("answer OK");
            app.Run("type Número de tarjeta 5555555555554444");
            app.Run("type mm 1");
            Assert.Contains("El mes de vencimiento requiere 2 dígitos.", app.Run("tap Guardar tarjeta"));
            app.Run("answer OK");
            app.Run("type mm 12");
            app.Run("type aa 29");
            Assert.Contains("Por favor ingresa el código de verificación de tu tarjeta.", app.Run("tap Guardar tarjeta"));
            app.Run("answer OK");
            app.Run("type CVV 123");
            app.Run("tap Guardar tarjeta");
            // Saving finishes asynchronously, so the test waits two seconds before it expects the
            // payments screen again.
            var screen = app.Run("wait 2");
            Assert.Contains("== PaymentsView", screen);
            Assert.Contains("-- toast: Tarjeta guardada :)", screen);
            Assert.Contains("* image ic_mastercard | XXXX-4444 | Crédito | image IcDelete", screen);
            // The new card is stored with brand MASTER and is not the default, so its row carries
            // only the delete image.
            lock (app.State) Assert.Contains(app.Ana().Cards, c => c.Last4 == "4444" && c.Brand == "MASTER" && !c.Default);
        }

        [Fact]
        public void Job56_PaymentWebPagesOpenWithTheSessionToken()
        {
            using var app = OpenPayments();
            string token;
            // The expected token is the key of the last token entry whose value is the user's
            // client id.
            lock (app.State) token = app.State.Tokens.Last(t => t.Value == app.Ana().ClientId).Key;
            // Each tap opens the in-app web view on a page, and the page must receive the session
            // token in the X-zalraria-token header. Cerrar returns to payments, so every tap
            // starts from the same screen.
            foreach (var (tap, url) in new[] { ("Ver detalles", "https://account.rideshare.example/mi-membresia/"),
                ("btn_10", "https://portal.example/paypal_registrar_cuenta"), ("Pagar con Oxxo", "https://portal.example/mi-saldo/") })
            {
                var screen = app.Run("tap " + tap);
                Assert.Contains("== SyraRioView", screen);
                Assert.Contains($"web {url} (X-zalraria-token: {token})", screen);
                Assert.Contains("== PaymentsView", app.Run("tap Cerrar"));
            }
        }
    }
}
