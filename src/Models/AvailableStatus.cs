/*
 * User availability states; the default value is Ready.
 */
namespace Zalraria.Models {

    public enum AvailableStatus {
        Ready, Riding, Booking, Suspended, Guest
    }

}
