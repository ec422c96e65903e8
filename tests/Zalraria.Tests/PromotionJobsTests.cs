/*
 * Checks the Viajes Gratis group for the seeded user: the ecocash balance and its dated history,
 * sharing an invite, redeeming a promo code, and the rewards screens with their medals. Most tests
 * start from OpenFreeRides, which signs in and opens the group from the menu. The balance, invite
 * code and ride count are read from the server state under its lock, so the patterns never
 * hard-code them.
 */
using System.Linq;
using Xunit;

namespace Zalraria.Tests
{
    /// <summary>Jobs 57–60: ecocash, inviting friends, promo codes and rewards, signed in as the seeded user.</summary>
    public class PromotionJobsTests
    {
        static AppSession OpenFreeRides()
        {
            var app = Signed.In();
            app.Run("menu");
            Assert.Contains("== OptionsView \"Viajes Gratis\"", app.Run("tap Viajes Gratis"));
            return app;
        }

        [Fact]
        public void Job57_MiEcocashShowsTheBalanceAndItsHistoryByDate()
        {
            using var app = OpenFreeRides();
            var screen = app.Run("tap Mi Ecocash");
            int balance;
            lock (app.State) balance = app.Ana().Ecocash;
            // The seeded balance is a single welcome credit. The same $balance therefore appears
            // as the total and as the one history row under a dd/MM/yyyy date.
            Assert.Matches($"== EcocashView \"Mi Ecocash\"\\s+Saldo\\s+\\${balance}\\s+\\* \\d\\d/\\d\\d/\\d{{4}}\\s+\\* Saldo de bienvenida \\| \\${balance}", screen);
        }

        [Fact]
        public void Job58_GanaEcocashSharesTheInviteTextWithTheUsersCode()
        {
            using var app = OpenFreeRides();
            Assert.Contains("[Enviar invitaciones]", app.Run("tap Gana Ecocash"));
            string code;
            lock (app.State) code = app.Ana().InviteCode;
            var output = app.Run("tap Enviar invitaciones");
            // Carriage returns are stripped so that the expected text, with its \n breaks, matches
            // whatever line endings the output uses.
            Assert.Contains("Compartir: Ana te regala $200 para que seas feliz en tus trayectos. Regístrate en Zalraria y haz tus primeros viajes gratis:\n" + code + "\n", output.Replace("\r", ""));
        }

        [Fact]
        public void Job59_RedeemingAPromoCodeAddsEcocash()
        {
            using var app = OpenFreeRides();
            app.Run("tap Promociones");
            Assert.Contains("¡Ups! — Debes introducir un código para continuar.", app.Run("tap Aplicar promoción"));
            app.Run("answer OK");
            app.Run("type Código NOEXISTE");
            app.Run("tap Aplicar promoción");
            // The app's retry policy tries a refused request three times, 2 s apart.
            Assert.Contains("¡Ups! — El código no es válido.", app.Run("wait 5"));
            app.Run("answer OK");
            // The code is typed in lower case and later listed as ZOCALO100 in the history.
            app.Run("type Código zocalo100");
            Assert.Contains("¡Éxito! — ¡Listo! Ya tienes tu ecocash disponible.", app.Run("tap Aplicar promoción"));
            Assert.Contains("== OptionsView", app.Run("answer OK"));
            // The code adds $100, so the balance goes from the seeded 50 to 150.
            lock (app.State) Assert.Equal(150, app.Ana().Ecocash);
            Assert.Contains("* Código ZOCALO100 | $100", app.Run("tap Mi Ecocash"));
        }

        [Fact]
        public void Job60_RewardsShowTheCategoriesMedalsAndAMedalsPopup()
        {
            using var app = Signed.In();
            app.Run("menu");
            int rides;
            // The expected count covers only the user's finished rides, those with Finish set.
            lock (app.State) rides = app.State.Rides.Count(r => r.ClientId == app.Ana().ClientId && r.Finish != null);
            var screen = app.Run("tap Viajes");
            Assert.Matches($"== RewardsView \"Recompensas\"\\s+Viajes\\s+Ahorro CO2\\s+Ahorro \\$ vs taxi\\s+image rewards_viajes\\s+En viajes has recorrido\\s+{rides}\\s+Viajes", screen);
            // The first medal is unlocked (get_unlocked_rewards.json), the others show the lock.
            Assert.Matches(@"Primer viaje\s+\[reward_viajes_1\]\s+5 viajes\s+\[reward_viajes_5\]\s+image IcLocked", screen);

            // The CO2 saving is matched as a number with two decimals followed by Kg, next to the
            // first CO2 medal.
            Assert.Matches(@"image rewards_co2\s+Has ahorrado\s+\d+\.\d\d\s+Kg\s+1 kg de CO2", app.Run("tap Ahorro CO2"));
            // A medal opens a popup with its title, image and description; back closes it before
            // the test switches categories again.
            Assert.Matches(@"-- popup PopupPageView\s+Medalla 1 kg de CO2\s+image reward_co2_1\s+Evita 1 kg de CO2\.", app.Run("tap reward_co2_1"));
            app.Run("back");
            app.Run("tap Viajes");
            Assert.Matches(@"Medalla Primer viaje\s+image reward_viajes_1\s+¡Hiciste tu primer viaje!", app.Run("tap Primer viaje"));
        }
    }
}
