/*
 * Card kinds: credit or debit.
 */
namespace Zalraria.Models {

    public enum PaymentMethodType {
        CreditCard,
        DebitCard
    }

}
