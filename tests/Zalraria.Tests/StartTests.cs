/*
 * Drives an app session to check that a new user starts on the home view, and that tapping the
 * phone-number prompt opens the signup screen.
 */
using Xunit;

namespace Zalraria.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewUserLandsOnHomeAndOpensThePhoneNumberScreen()
        {
            using var app = new AppSession();
            Assert.Contains("== HomeView", app.Screen);
            Assert.Contains("[Ingresa tu celular]", app.Screen);

            // The assertion below checks the screen text returned by Run after the tap.
            var screen = app.Run("tap Ingresa tu celular");
            Assert.Contains("== SignupPhoneNumberView \"Número celular\"", screen);
        }
    }
}
