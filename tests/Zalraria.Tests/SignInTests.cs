/*
 * Signs in a known phone number with the SMS code read from the session and checks that the map
 * shows scooters and stations.
 */
using Xunit;

namespace Zalraria.Tests
{
    public class SignInTests
    {
        [Fact]
        public void KnownNumberSignsInWithTheSmsCodeAndShowsTheScootersOnTheMap()
        {
            using var app = new AppSession();
            app.Run("tap Ingresa tu celular");
            app.Run("type Número 5512345678");
            Assert.Contains("== SignupVerificationCodeView", app.Run("tap Siguiente"));
            app.Run("type \"4 dígitos\" " + app.SmsCode("5512345678"));
            app.Run("tap Iniciar sesión");
            // The dialog that follows sign-in is dismissed before the map is checked.
            var screen = app.Run("answer Cancelar");
            Assert.Contains("== MainMapView \"Elige tu scooter\"", screen);
            Assert.Contains("pin Clásico 1201", screen);
            Assert.Contains("pin Estación Catedral", screen);
        }
    }
}
