/*
 * String identifiers for the two payment method kinds.
 */
namespace Zalraria.Helpers.Signup {

    public static class TypePaymentMethod {

        public const string OxxoPay = "oxxopay";
        public const string CreditCard = "creditcard";

    }

}
