/*
 * Each test drives an AppSession through text commands ("tap", "type", "pick", "answer", "wait")
 * and asserts on the screen text each command returns. Splash and SignUp are prefixes that leave
 * the session at a known point, so every test starts from that state and changes only what it
 * checks. Account data is then checked directly in app.State, always inside a lock on that object.
 */
using System.Linq;
using Xunit;

namespace Zalraria.Tests
{
    /// <summary>Jobs 14–18: the older account screens, reached from the phone screen's "Regresar a la versión anterior".</summary>
    public class AccountJobsTests
    {
        /// <summary>
        /// Gives a fresh session on the splash screen: it opens the phone screen first, because the
        /// older screens are reached only from its "Regresar a la versión anterior" link. The
        /// caller owns the session and disposes it through using.
        /// </summary>
        static AppSession Splash()
        {
            var app = new AppSession();
            app.Run("tap Ingresa tu celular");
            Assert.Contains("== SplashScreenView", app.Run("tap Regresar a la versión anterior"));
            return app;
        }

        /// <summary>
        /// Expects the splash screen and leaves the create-account form filled but not sent, so
        /// each test can change the country or password before tapping "Crear cuenta". The terms
        /// box is ticked by tapping it once, so SignUp must not run twice on one form.
        /// </summary>
        static void SignUp(AppSession app, string password)
        {
            Assert.Contains("== CreateAccountView", app.Run("tap Regístrate"));
            app.Run("type Nombre Luis");
            app.Run("type Apellidos Pérez");
            app.Run("type Correo luis@example.com");
            app.Run("type Contraseña " + password);
            app.Run("pick BirthDate 1990-05-17");
            app.Run("type Celular 5587654321");
            app.Run("tap TermsCheck");
        }

        [Fact] // 14
        public void EmailSignInReachesTheMap()
        {
            using var app = Splash();
            Assert.Contains("== LoginView", app.Run("tap Iniciar sesión"));
            // Tapping "Iniciar sesión" with both fields empty gives a dialog, and "answer OK" must
            // close it before typing can continue.
            Assert.Contains("Por favor introduce tu correo y contraseña antes de continuar.", app.Run("tap Iniciar sesión"));
            app.Run("answer OK");
            app.Run("type Email ana.lopez@example.com");
            app.Run("type Contraseña Zalraria2024");
            app.Run("tap Iniciar sesión");
            // After sign-in a prompt comes up, and answering "Cancelar" lands on the map titled
            // "Elige tu scooter".
            Assert.Contains("== MainMapView \"Elige tu scooter\"", app.Run("answer Cancelar"));
            // The menu shows the first name of the signed-in account, which shows the session
            // holds the right user.
            Assert.Contains("Ana", app.Run("menu"));
        }

        [Fact] // 15
        public void ForgotPasswordSendsTheInstructions()
        {
            using var app = Splash();
            app.Run("tap Iniciar sesión");
            Assert.Contains("== ForgotPasswordView", app.Run("tap Olvidé mi contraseña"));
            Assert.Contains("Por favor introduce un correo antes de continuar.", app.Run("tap Enviar instrucciones"));
            app.Run("answer OK");
            app.Run("type Email ana.lopez@example.com");
            Assert.Contains("Correo enviado — Sigue las instrucciones que se enviaron a tu correo :).", app.Run("tap Enviar instrucciones"));
            // Closing the sent-mail confirmation returns to the login screen, not to the recovery
            // form.
            Assert.Contains("== LoginView", app.Run("answer OK"));
        }

        [Fact] // 16
        public void GuestBrowsesTheMapWithTheGuestMenu()
        {
            using var app = Splash();
            app.Run("tap Ver Mapa");
            var screen = app.Run("answer Cancelar");
            Assert.Contains("== MainMapView", screen);
            // The guest map still shows scooter pins, with a sign-up prompt in place of the ride
            // controls.
            Assert.Contains("Regístrate para tomar tu scooter", screen);
            Assert.Contains("pin Clásico 1201", screen);
            screen = app.Run("menu");
            Assert.Contains("Regresar al inicio", screen);
            // The guest menu offers "Regresar al inicio" and no sign-out entry.
            Assert.DoesNotContain("Cerrar sesión", screen);
        }

        [Fact] // 17
        public void EmailSignUpCreatesTheAccountAndOpensTheCardStep()
        {
            using var app = Splash();
            // "abc" is 3 characters, under the 6-character minimum, so the first "Crear cuenta"
            // below is refused.
            SignUp(app, "abc");
            // The country code button starts at +52; picking Colombia changes it to +57, which is
            // stored as "57" with no plus sign.
            app.Run("tap +52");
            Assert.Contains("+57", app.Run("tap Colombia"));
            Assert.Contains("La contraseña debe tener al menos 6 caracteres.", app.Run("tap Crear cuenta"));
            app.Run("answer OK");
            // "secreto1" has 8 characters, so the second attempt passes the length rule and opens
            // the card step.
            app.Run("type Contraseña secreto1");
            var screen = app.Run("tap Crear cuenta");
            Assert.Contains("== AddCardView", screen);
            Assert.Contains("toast: ¡Genial! Tu cuenta fue creada exitosamente.", screen);
            lock (app.State) Assert.Equal(("Luis", "57"), (app.State.ByEmail("luis@example.com").FirstName, app.State.ByEmail("luis@example.com").CountryCode));
        }

        [Fact] // 18
        public void OnboardingStepsSaveTheCardAndTheIds()
        {
            using var app = Splash();
            SignUp(app, "secreto1");
            app.Run("tap Crear cuenta");
            // The field name has a space, so it is quoted to keep it as one argument.
            app.Run("type \"Número de tarjeta\" 4111111111111111");
            app.Run("type mm 12");
            app.Run("type aa 29");
            app.Run("type CVV 123");
            // "wait 3" lets the card confirmation pass before the screen moves on to AddIdsView.
            Assert.Contains("Todo bien con tu tarjeta :)", app.Run("tap Guardar"));
            Assert.Contains("== AddIdsView", app.Run("wait 3"));
            // Sending with no photos gives a dialog, and no screen change, until both the license
            // and the selfie are marked.
            Assert.Contains("Necesitamos que subas tus fotos para validar tu identidad", app.Run("tap Enviar IDs"));
            app.Run("answer OK");
            app.Run("tap Licencia vigente");
            app.Run("tap IcSelfieM");
            Assert.Contains("== TrainingVideoHubView", app.Run("tap Enviar IDs"));
            lock (app.State)
            {
                var user = app.State.ByEmail("luis@example.com");
                // Single asserts that exactly one card was saved; 4111111111111111 ends in "1111".
                Assert.Equal("1111", user.Cards.Single().Last4);
                Assert.True(user.License && user.Selfie);
            }
        }
    }
}
