/*
 * Billing periods: monthly or annual.
 */
namespace Zalraria.Models {

    public enum PaymentCycle {
        Monthly,
        Annual
    }

}
