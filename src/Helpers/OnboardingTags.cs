/*
 * String tags that name onboarding steps.
 */
namespace Zalraria.Helpers {
    public static class OnboardingTags {
        /// <summary>
        /// Has the same value as StepTags.BasicData, so a comparison by value cannot tell the two
        /// apart.
        /// </summary>
        public const string CreateAccount = "datos";
        public const string MembershipDetails = "info_membresia";
        public const string AddCard = "forma_pago";
        public const string AddIdentification = "agregar_ids";
        public const string Training = "induccion_virtual";
    }
}
