/*
 * Spanish page titles shown in the UI, kept as constants so that views share one copy.
 */
namespace Zalraria.Services
{
    public static class PageViewTitles
    {
        public const string PickScooterText = "Elige tu scooter";
        public const string RideFeedbackTitle = "¿Qué tal tu viaje?";
        public const string RateAppTitle = "¿Estás disfrutando la app?";
    }
}
