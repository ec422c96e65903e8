/*
 * Drives a signed-in app through typed commands and checks screens and the calls the server
 * records. A push or link is stored first and its screen only opens after a restart, once the
 * update prompt is declined with "answer Cancelar". Popup pushes show at once. Their tracked
 * events reach the server only after the map starts again.
 */
using System;
using System.Linq;
using Xunit;

namespace Zalraria.Tests
{
    /// <summary>Jobs 67–68: screens opened from a push notification or a deep link, and campaign popups.</summary>
    public class NotificationJobsTests
    {
        /// <summary>
        /// Counts recorded track_push_event calls whose serialized body holds the journey id
        /// followed at once by the event name, ignoring case: ("open", "cj-67") matches
        /// "customerJourneyMapId":"cj-67","event":"open". A body that orders these keys otherwise
        /// counts zero. The lock matches AppSession's use of the shared state.
        /// </summary>
        static int Events(AppSession app, string name, string journey)
        {
            lock (app.State)
                return app.State.Recorded.Count(n => (string)n["call"] == "eventos_push_app/track_push_event" && n["body"].ToJsonString().IndexOf($"\"customerJourneyMapId\":\"{journey}\",\"event\":\"{name}\"", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        [Fact]
        public void Job67_APushOrALinkOpensItsScreenAtTheNextStart()
        {
            using var app = Signed.In();
            Assert.Contains("notificación guardada", app.Run("push NotificationLinkedView PromoCode {\"webViewTitle\":\"VERANO10\",\"customerJourneyMapId\":\"cj-67\"}"));
            app.Restart();
            // The stored push opens its PromoCode screen after the prompt, with webViewTitle shown
            // in the Código entry.
            Assert.Contains("entry Código = VERANO10", app.Run("answer Cancelar"));
            // Back on the map, it starts again and sends the "open" event kept when the screen opened.
            Assert.Contains("== MainMapView", app.Run("back"));
            // "wait 1" follows the map's start, as in Signed.In, before the recorded calls are
            // counted.
            app.Run("wait 1");
            Assert.Equal(1, Events(app, "open", "cj-67"));
            // A deep link is stored in the same way and opens its screen only after the next
            // start.
            Assert.Contains("enlace guardado", app.Run("open zalraria://app/Payments"));
            app.Restart();
            Assert.Contains("== PaymentsView", app.Run("answer Cancelar"));
            // An unknown screen name does nothing: the map stays.
            app.Run("push NotificationLinkedView Nada {}");
            app.Restart();
            Assert.Contains("== MainMapView", app.Run("answer Cancelar"));
        }

        [Fact]
        public void Job68_APopupPushShowsItsButtonAndTracksTheClickAndTheClose()
        {
            using var app = Signed.In();
            var screen = app.Run("push Popup - {\"popupType\":2,\"customerJourneyMapId\":\"cj-68\",\"propertiesElements\":[{\"title\":\"Viajes gratis\",\"content\":\"Invita a un amigo y gana.\",\"actionDefinition\":{\"actionType\":\"Url\",\"actionText\":\"Ver más\",\"actionData\":\"https://app.example/promo\"}}]}");
            Assert.Contains("-- popup PopupPageView", screen);
            Assert.Contains("Invita a un amigo y gana.", screen);
            screen = app.Run("tap Ver más");
            Assert.Contains("== ExternalWebView", screen);
            Assert.Contains("https://app.example/promo", screen);
            app.Run("back");
            // An empty ActionData is only reported: nothing shows.
            Assert.DoesNotContain("-- popup", app.Run("push Popup - {\"popupType\":1,\"propertiesElements\":[{\"image\":\"promo.png\",\"actionDefinition\":{\"actionType\":\"Url\",\"actionText\":\"Ver\"}}]}"));
            // popupType 3 with two elements shows the first image.
            Assert.Contains("image tour_01.png", app.Run("push NotificationPopup - {\"popupType\":3,\"customerJourneyMapId\":\"cj-68b\",\"propertiesElements\":[{\"image\":\"tour_01.png\"},{\"image\":\"tour_02.png\"}]}"));
            // The close icon removes the popup, which is what records the dismissed event for
            // cj-68b.
            Assert.DoesNotContain("-- popup", app.Run("tap icClosePopup"));
            // The events kept on the phone are sent when the map starts again.
            app.Restart();
            app.Run("answer Cancelar");
            app.Run("wait 1");
            // Both counts are exactly one, so each event is sent once and not repeated by the
            // extra start.
            Assert.Equal(1, Events(app, "clicked", "cj-68"));
            Assert.Equal(1, Events(app, "dismissed", "cj-68b"));
        }
    }
}
