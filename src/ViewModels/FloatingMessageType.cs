/*
 * Selects which floating message to show: finishing a ride, connecting, changing ignition or
 * updating location.
 */
using Zalraria.Services.Popup;
using Xamarin.Forms;

namespace Zalraria.ViewModels
{
    public enum FloatingMessageType
    {
        FinishingRide,
        ConnectingToScooter,
        ChangingScooterIgnition,
        UpdatingUserLocation
    }
}
