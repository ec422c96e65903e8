/*
 * Walks a new phone number through sign-up, from the home slides to the card, Oxxo and photo
 * steps. It checks each screen's refusals and the user that the server stores. The static helpers
 * build on each other, from RequestCode to NewUser to BasicData to ToPaymentMethods, and each
 * returns the screen its last step shows, so a test starts at the step it checks. SMS codes come
 * from the session's SmsCode. Stored users are looked up under the state's lock by country code 52
 * and the number.
 */
using Xunit;
using Zalraria.Server;

namespace Zalraria.Tests
{
    /// <summary>Jobs 1–13: the home slides, the phone number, the SMS code and the sign-up steps.</summary>
    public class SignupJobsTests
    {
        static User UserOf(AppSession app, string phone)
        {
            // ByPhone takes the country code and the number separately; every number in these
            // tests uses the default code 52.
            lock (app.State) return app.State.ByPhone("52", phone);
        }

        // A new number up to the code screen (jobs 2 and 4).
        static string RequestCode(AppSession app, string phone)
        {
            app.Run("tap Ingresa tu celular");
            app.Run("type Número " + phone);
            app.Run("tap Siguiente");
            // The terms must be accepted before Enviar código; otherwise the server's refusal
            // dialog appears, as Job4 checks.
            app.Run("tap Acepto términos y condiciones");
            return app.Run("tap Enviar código");
        }

        // A new number with its SMS code: the first sign-up step (job 5).
        static string NewUser(AppSession app, string phone)
        {
            RequestCode(app, phone);
            app.Run("type \"4 dígitos\" " + app.SmsCode(phone));
            return app.Run("tap Siguiente");
        }

        // The basic data typed and sent: the birthdate step (job 7).
        static string BasicData(AppSession app, string phone, string email = "luis.perez@example.com")
        {
            NewUser(app, phone);
            app.Run("type Nombre(s) Luis");
            app.Run("type Apellidos Pérez Gómez");
            app.Run("type Correo " + email);
            // Hombre picks the gender, the last input before the step is sent.
            app.Run("tap Hombre");
            return app.Run("tap Siguiente");
        }

        // Birthdate and photos skipped: the payment method step (job 9).
        static string ToPaymentMethods(AppSession app, string phone)
        {
            BasicData(app, phone);
            app.Run("tap Saltar paso");
            return app.Run("tap Saltar paso");
        }

        [Fact]
        public void Job1_SlidesGoForwardAndWrapAround()
        {
            using var app = new AppSession();
            Assert.Contains("image home_view_slide01", app.Screen);
            // Each slide is advanced by tapping its own caption, after which the next slide's
            // caption shows.
            Assert.Contains("Es fácil y práctico", app.Run("tap Llega feliz a tu destino"));
            app.Run("tap Es fácil y práctico");
            Assert.Contains("Regístrate, checa el mapa,", app.Run("tap Usa tu tiempo en lo que más te gusta"));
            // Tapping the last slide's caption wraps back to the first slide, with its image and
            // caption.
            var screen = app.Run("tap Regístrate, checa el mapa,");
            Assert.Contains("image home_view_slide01", screen);
            Assert.Contains("Llega feliz a tu destino", screen);
        }

        [Fact]
        public void Job2_EmptyNumberIsRefusedAndANewNumberShowsTheTerms()
        {
            using var app = new AppSession();
            app.Run("tap Ingresa tu celular");
            // An empty number is refused before any request is made. The dialog renders as "title
            // — message".
            Assert.Contains("-- dialog: Número celular — Debes ingresar tu número celular.", app.Run("tap Siguiente"));
            app.Run("answer OK");
            app.Run("type Número 5598765432");
            var screen = app.Run("tap Siguiente");
            // A number the server does not know leads to the terms checkbox and Enviar código
            // instead of straight to the code screen.
            Assert.Contains("Acepto términos y condiciones", screen);
            Assert.Contains("[Enviar código]", screen);
        }

        [Fact]
        public void Job3_PickedCountryCodeReplacesTheMexicanOne()
        {
            using var app = new AppSession();
            Assert.Contains("+52", app.Run("tap Ingresa tu celular"));
            // The country-code button opens the country list; picking Colombia returns to the
            // phone screen with +57 in place of +52.
            var list = app.Run("tap +52");
            Assert.Contains("== CountriesListView \"País\"", list);
            Assert.Contains("* Colombia | +57", list);
            Assert.Contains("* Alemania | +49", list);
            var screen = app.Run("tap Colombia");
            Assert.Contains("== SignupPhoneNumberView", screen);
            Assert.Contains("+57", screen);
        }

        [Fact]
        public void Job4_AcceptedTermsSendTheSmsCodeAndUnacceptedOnesShowTheServerMessage()
        {
            using var app = new AppSession();
            app.Run("tap Ingresa tu celular");
            app.Run("type Número 5598765432");
            app.Run("tap Siguiente");
            // Sending without accepting the terms shows the server's message. After OK, Siguiente
            // is tapped again to show the terms screen once more.
            Assert.Contains("Debes aceptar los términos y condiciones.", app.Run("tap Enviar código"));
            app.Run("answer OK");
            app.Run("tap Siguiente");
            Assert.Contains("image CheckboxChecked", app.Run("tap Acepto términos y condiciones"));
            Assert.Contains("== SignupVerificationCodeView \"Código de verificación\"", app.Run("tap Enviar código"));
            Assert.Matches("^[0-9]{4}$", app.SmsCode("5598765432"));
        }

        [Fact]
        public void Job5_NewNumberCodeContinuesTheSignupAndThreeDigitsDoNothing()
        {
            using var app = new AppSession();
            RequestCode(app, "5598765432");
            var code = app.SmsCode("5598765432");
            // Three digits are not a full code, so Siguiente stays on the code screen. The full
            // code then continues to the basic-data step.
            app.Run("type \"4 dígitos\" " + code.Substring(0, 3));
            Assert.Contains("== SignupVerificationCodeView", app.Run("tap Siguiente"));
            app.Run("type \"4 dígitos\" " + code);
            var screen = app.Run("tap Siguiente");
            Assert.Contains("== SignupBasicDataView \"Tus datos\"", screen);
            Assert.Contains("entry Correo electrónico", screen);
        }

        [Fact]
        public void Job6_ResentCodeIsTheOneThatWorks()
        {
            using var app = new AppSession();
            RequestCode(app, "5598765432");
            var first = app.SmsCode("5598765432");
            // Resending issues a new code, which is read again after the tap; only that second
            // code is typed.
            Assert.Contains("== SignupVerificationCodeView", app.Run("tap Reenviar código"));
            var second = app.SmsCode("5598765432");
            Assert.Matches("^[0-9]{4}$", second);
            app.Run("type \"4 dígitos\" " + second);
            Assert.Contains("== SignupBasicDataView", app.Run("tap Siguiente"));
        }

        [Fact]
        public void Job7_BasicDataCreatesTheAccountAfterABadEmailIsRefused()
        {
            using var app = new AppSession();
            // A malformed email is refused before the step completes. After the correction, the
            // user is stored with the typed names and email.
            var screen = BasicData(app, "5598765432", "luis.perez@");
            Assert.Contains("-- dialog: Tus datos — El email ingresado tiene un formato inválido.", screen);
            app.Run("answer OK");
            app.Run("type Correo luis.perez@example.com");
            Assert.Contains("== SignupBirthdateView \"Fecha de nacimiento\"", app.Run("tap Siguiente"));
            var user = UserOf(app, "5598765432");
            Assert.Equal(("Luis", "Pérez Gómez", "luis.perez@example.com"), (user.FirstName, user.LastName, user.Email));
        }

        [Fact]
        public void Job8_BirthdateUnder18IsRefusedAndAnAdultOneIsSaved()
        {
            using var app = new AppSession();
            BasicData(app, "5598765432");
            app.Run("tap Fecha de nacimiento");
            app.Run("type dd 29");
            app.Run("type mm 02");
            // 29/02/1900 is refused because 1900 is not a leap year, so February has 28 days.
            Assert.Contains("El mes 02 tiene 28 días", app.Run("type yyyy 1900"));
            app.Run("type dd 15");
            app.Run("type mm 06");
            // 15/06/2012 is refused as under age. Changing only the year to 1990 makes the date
            // valid, and Aceptar shows it in long form.
            Assert.Contains("Debes ser mayor de edad para usar el servicio.", app.Run("type yyyy 2012"));
            app.Run("type yyyy 1990");
            Assert.Contains("[15 junio 1990]", app.Run("tap Aceptar"));
            Assert.Contains("== SignupDriversLicenseView", app.Run("tap Siguiente"));
            // The birthdate is stored in yyyy-MM-dd form.
            Assert.Equal("1990-06-15", UserOf(app, "5598765432").Birthdate);
        }

        [Fact]
        public void Job9_PaymentMethodsOpenTheCardScreenAndSkipGoesToTheMap()
        {
            using var app = new AppSession();
            var screen = ToPaymentMethods(app, "5598765432");
            Assert.Contains("== SignupPaymentMethodsView \"Forma de pago\"", screen);
            Assert.Contains("== SignupCardPaymentView", app.Run("tap Tarjeta de crédito / débito"));
            app.Run("back");
            Assert.Contains("== SignupOxxoPayView", app.Run("tap Oxxo Pay"));
            app.Run("back");
            app.Run("tap Saltar paso");
            // Skipping the payment step leaves the registration incomplete, so the map shows a
            // banner asking to complete it.
            screen = app.Run("answer Cancelar");
            Assert.Contains("== MainMapView \"Elige tu scooter\"", screen);
            Assert.Contains("Completa tu registro para tomar tu scooter", screen);
        }

        [Fact]
        public void Job10_CardIsRegisteredAfterAPastDateIsRefused()
        {
            using var app = new AppSession();
            ToPaymentMethods(app, "5598765432");
            app.Run("tap Tarjeta de crédito / débito");
            // The typed card number is shown grouped in fours with hyphens.
            Assert.Contains("4111-1111-1111-1111", app.Run("type Número de tarjeta 4111111111111111"));
            app.Run("type MM/AA 0124");
            app.Run("type CVC 123");
            // The first expiry is refused as not later than the current month. Typing 1229 then
            // stores a card with month 12 and last four 1111.
            Assert.Contains("-- dialog: Tarjeta de pago — La fecha de vencimiento debe ser mayor al mes actual.", app.Run("tap Aceptar"));
            app.Run("answer OK");
            app.Run("type MM/AA 1229");
            Assert.Contains("-- toast: Todo bien con tu tarjeta :)", app.Run("tap Aceptar"));
            var card = Assert.Single(UserOf(app, "5598765432").Cards);
            Assert.Equal(("1111", 12), (card.Last4, card.Month));
            // The screens from the wait and from the cancelled dialog are joined, so MainMapView
            // may appear in either one.
            Assert.Contains("== MainMapView", app.Run("wait 3") + app.Run("answer Cancelar"));
        }

        [Fact]
        public void Job11_OxxoReferenceIsCreatedForAnAmountAboveZero()
        {
            using var app = new AppSession();
            ToPaymentMethods(app, "5598765432");
            app.Run("tap Oxxo Pay");
            app.Run("tap Cargar saldo");
            app.Run("type Entry_Amount abc");
            Assert.Contains("Ingresa el monto", app.Run("tap Aceptar"));
            // A non-numeric amount is refused. 1,500 with a thousands comma is accepted and stored
            // as 1500.
            app.Run("type Entry_Amount 1,500");
            var screen = app.Run("tap Aceptar");
            // Value throws if no reference was created; the reference shown on screen is then
            // tapped to copy it.
            var oxxo = UserOf(app, "5598765432").Oxxo.Value;
            Assert.Equal(1500, oxxo.Amount);
            Assert.Contains("Referencia", screen);
            Assert.Contains(oxxo.Oxxo, screen);
            Assert.Contains("-- toast: ¡La referencia ha sido copiada!", app.Run("tap " + oxxo.Oxxo));
            // Closing the popup and cancelling the dialog that follows returns to the map.
            app.Run("tap icClosePopup");
            Assert.Contains("== MainMapView", app.Run("answer Cancelar"));
        }

        [Fact]
        public void Job12_LicenceAndSelfiePhotosAreUploaded()
        {
            using var app = new AppSession();
            BasicData(app, "5598765432");
            // A single skip passes the birthdate and leaves the licence photo step.
            app.Run("tap Saltar paso");
            Assert.Contains("¡Foto de licencia lista!", app.Run("tap Tomar foto a licencia"));
            // ¡Listo! appears only after both photos are taken. It continues to the payment
            // methods, and the user is saved with License and Selfie both set.
            Assert.Contains("[¡Listo!]", app.Run("tap Selfie con licencia en mano"));
            Assert.Contains("== SignupPaymentMethodsView", app.Run("tap ¡Listo!"));
            var user = UserOf(app, "5598765432");
            Assert.True(user.License && user.Selfie);
        }

        [Fact]
        public void Job13_UnfinishedSignupResumesFromStatusBarMenuAndBlockedReservar()
        {
            using var app = new AppSession();
            ToPaymentMethods(app, "5598765432");
            // Skipping the payment methods and cancelling the dialog reaches the map with sign-up
            // unfinished.
            app.Run("tap Saltar paso");
            app.Run("answer Cancelar");
            // Each way back into sign-up resumes at the birthdate step, the first step that was
            // skipped: the banner, the menu item and the refused Reservar.
            Assert.Contains("== SignupBirthdateView", app.Run("tap Completa tu registro para tomar tu scooter"));
            app.Run("back");
            app.Run("menu");
            Assert.Contains("== SignupBirthdateView", app.Run("tap Completar registro"));
            app.Run("back");
            app.Run("tap Clásico 1201");
            Assert.Contains("Para poder usar tu scooter, necesitas completar tu registro.", app.Run("tap Reservar"));
            Assert.Contains("== SignupBirthdateView", app.Run("answer Completar registro"));
        }
    }
}
