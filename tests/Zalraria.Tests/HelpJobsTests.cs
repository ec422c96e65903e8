/*
 * The help tests open each help entry from the map's menu: the support chat, the legal list, the
 * FAQ, driving classes and the lesson videos. They check the rendered text, down to exact line
 * layout and counts of checkbox images, and go to app.State for the token, the reserved class and
 * its spot count. OpenClasses is the shared route to the class list.
 */
using System.Linq;
using Xunit;

namespace Zalraria.Tests
{
    /// <summary>Jobs 61–66: support chat, legal documents, FAQ, driving classes and tutorial videos.</summary>
    public class HelpJobsTests
    {
        /// <summary>
        /// Opens the menu, then "Cómo usar", then the class scheduler, and returns the class list
        /// screen.
        /// </summary>
        static string OpenClasses(AppSession app)
        {
            app.Run("menu");
            app.Run("tap Cómo usar");
            return app.Run("tap Agendar clase de manejo");
        }

        [Fact]
        public void SupportChatOverlaysTheMapWithTheUsersHeadersAndClosesWhenTheMapAppearsAgain()
        {
            using var app = Signed.In();
            app.Run("menu");
            var screen = app.Run("tap Ayuda");
            string token;
            // Finds the session token by its value, the rider's ClientId, so the chat's token
            // header can be matched exactly.
            lock (app.State) token = app.State.Tokens.First(t => t.Value == app.Ana().ClientId).Key;
            Assert.Contains("== MainMapView \"Centro de soporte\"", screen);
            Assert.Contains($"web https://portal.example/chat-de-soporte-desde-app (X-zalraria-token: {token}, help-scout-name: Ana, help-scout-email: ana.lopez@example.com)", screen);

            app.Run("menu");
            app.Run("tap Legal");
            // Going back from Legal makes the map appear again, and the chat overlay must be gone
            // by then.
            screen = app.Run("back");
            Assert.Contains("== MainMapView \"Elige tu scooter\"", screen);
            Assert.DoesNotContain("chat-de-soporte", screen);
        }

        [Fact]
        public void LegalListOpensEachDocumentWithoutArrows()
        {
            using var app = Signed.In();
            app.Run("menu");
            Assert.Contains("== OptionsView \"Legal\"", app.Run("tap Legal"));
            // Each tuple holds the list entry to tap, the page title it opens with, and the path
            // segment of its page address.
            foreach (var (item, title, url) in new[] {
                ("Términos y Condiciones", "Términos y condiciones", "contrato"),
                ("Reglas de uso", "Reglas de uso", "reglas-de-uso"),
                ("Aviso de privacidad", "Aviso de privacidad", "aviso-de-privacidad") })
            {
                var screen = app.Run("tap " + item);
                // The "\n" and the two-space indent pin the layout: the title line comes directly
                // before the web line.
                Assert.Contains($"== ExternalWebView \"{title}\"\n  web https://app.example/{url}/\n", screen);
                // Legal pages have no navigation arrows, unlike the FAQ page below.
                Assert.DoesNotContain("IcGoBack", screen);
                // Going back after each page returns to the list, so the next entry can be tapped.
                Assert.Contains("== OptionsView \"Legal\"", app.Run("back"));
            }
        }

        [Fact]
        public void FaqShowsTheHelpSiteWithBackAndForwardArrows()
        {
            using var app = Signed.In();
            app.Run("menu");
            app.Run("tap Cómo usar");
            var screen = app.Run("tap FAQ");
            Assert.Contains("web https://help.app.example/\n  image IcGoBack\n  image IcGoForward", screen);
            // Nothing was visited before the first page: both arrows are answered and the page stays.
            Assert.StartsWith("== ExternalWebView", app.Run("tap IcGoBack"));
            Assert.StartsWith("== ExternalWebView", app.Run("tap IcGoForward"));
        }

        [Fact]
        public void DrivingClassesAreGroupedByDateAndAFullClassSaysSo()
        {
            using var app = Signed.In();
            var screen = OpenClasses(app);
            Assert.Contains("== TrainingEventsView \"Próximas inducciones\"", screen);
            // The header is matched by pattern because it names tomorrow's date; "5/8 disponibles"
            // means 3 of 8 spots are taken.
            Assert.Matches(@"\* Mañana, \d+ de \w+\n  \* Zalraria Centro \| 10:00-10:45 \| 5/8 disponibles\n", screen);
            Assert.Contains("* Alameda Central | 17:30-18:15 | Lleno", screen);

            // A full class answers with a toast and stays on the list, with no detail screen.
            screen = app.Run("tap Lleno");
            Assert.Contains("-- toast: Cupo lleno.", screen);
            Assert.Contains("== TrainingEventsView", screen);

            screen = app.Run("tap 12:00-12:45");
            Assert.Contains("== TrainingEventDetailsView \"Confirma tu clase\"", screen);
            Assert.Contains("12:00 / Mariana Ruiz / Av. 5 de Mayo 32, Centro, CDMX", screen);
        }

        [Fact]
        public void BookingAClassReservesASpotAndShowsTheConfirmation()
        {
            using var app = Signed.In();
            OpenClasses(app);
            app.Run("tap 10:00-10:45");
            var screen = app.Run("tap Confirmar");
            Assert.Contains("== TrainingPersonalConfirmedView \"Nos vemos pronto\"", screen);
            Assert.Contains("10:00\n  Mariana Ruiz\n  Av. 5 de Mayo 32, Centro, CDMX", screen);
            Assert.Contains("[Ver videos]", screen);
            Assert.Contains("[Explorar mapa]", screen);
            lock (app.State)
            {
                // Event 1 is the 10:00 class. With 3 spots taken before, the booking makes 4, the
                // count checked on the next line.
                Assert.Equal(1, app.Ana().TrainingEventId);
                Assert.Equal(4, app.State.Seed.Events.First(e => e.Id == 1).ReservedSpots);
            }
        }

        [Fact]
        public void WatchedLessonsAreTickedAndTheLastOneCompletesTheTutorial()
        {
            using var app = Signed.In();
            OpenClasses(app);
            app.Run("tap 10:00-10:45");
            app.Run("tap Confirmar");
            var screen = app.Run("tap Ver videos");
            Assert.Contains("== TrainingVideoHubView \"Aprende a usar Zalraria\"", screen);
            // Splitting on the image name gives one more piece than there are matches, so the
            // result minus 1 counts the unchecked boxes: 5, one for each lesson.
            Assert.Equal(5, screen.Split("CheckboxUnchecked").Length - 1);

            // Playing a lesson marks it watched at once and offers the next one in a dialog.
            screen = app.Run("tap 2. Para arrancar");
            Assert.Contains("video https://storage.googleapis.com/zalraria_app/videos/03_arrancar.mp4", screen);
            Assert.Contains("-- dialog: ¡Lección completada! — ¿Quieres ver la siguiente lección? [Sí] [Regresar a videos]", screen);
            screen = app.Run("answer Regresar a videos");
            // Matches the lesson block: its title, two more lines, the play icon, then a checked
            // box.
            Assert.Matches(@"2\. Para arrancar\n(  .*\n){2}  image IcPlay\n  image CheckboxChecked\n", screen);
            // One lesson is ticked, so 4 of the 5 remain unchecked.
            Assert.Equal(4, screen.Split("CheckboxUnchecked").Length - 1);

            // "Sí" plays the next remaining lesson until none is left.
            app.Run("tap 1. Antes de viajar");
            app.Run("answer Sí");
            app.Run("answer Sí");
            screen = app.Run("answer Sí");
            Assert.Contains("video https://storage.googleapis.com/zalraria_app/videos/06_terminar.mp4", screen);
            Assert.Contains("-- dialog: Tutorial completado — ¡Felicidades! Ahora ya sabes cómo usar Zalraria. [OK]", screen);
            screen = app.Run("answer OK");
            Assert.Contains("== TrainingVideoHubView", screen);
            // Once all five lessons are watched, no unchecked box is left.
            Assert.DoesNotContain("CheckboxUnchecked", screen);
        }
    }
}
