/*
 * Ride screen states; the default value is ScooterSelected, not None.
 */
namespace Zalraria.Models {

    public enum RideViews {
        ScooterSelected,
        StationSelected,
        ScooterBooked,
        ScooterParked,
        ScooterOnRide,
        ScooterAtDestination,
        Feedback,
        None
    }

}
