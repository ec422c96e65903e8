/*
 * Menu entries, ending with the logout entry.
 */
namespace Zalraria.Models {

    public enum MenuItemType {

        Home,
        Profile,
        Payment,
        Ecocash,
        Trips,
        Logout

    }

}
