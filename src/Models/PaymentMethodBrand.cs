/*
 * The card brands this model represents.
 */
namespace Zalraria.Models {

    public enum PaymentMethodBrand {
        Visa,
        MasterCard,
        AmEx
    }

}
