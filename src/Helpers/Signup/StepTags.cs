/*
 * String tags for the signup steps.
 */
namespace Zalraria.Helpers.Signup {
    public static class StepTags {
        /// <summary>
        /// AddCard and AddIdentification in OnboardingTags share values with PaymentMethod and
        /// DriversLicense here.
        /// </summary>
        public const string BasicData = "datos";
        public const string BirthDate = "actualizar_perfil";
        public const string PaymentMethod = "forma_pago";
        public const string DriversLicense = "agregar_ids";
    }
}
