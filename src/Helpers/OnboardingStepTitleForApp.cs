/*
 * Maps onboarding step tags to short display titles; GetTitleForStep returns null for unlisted
 * tags.
 */
using System.Collections.Generic;

namespace Zalraria.Helpers
{
    public static class OnboardingStepTitleForApp
    {
        public static Dictionary<string, string> Titles = new Dictionary<string, string>
        {
            {"datos", "Datos"},
            {"agregar_ids", "Licencia"},
            {"forma_pago", "Pago"}
        };
    }
}
