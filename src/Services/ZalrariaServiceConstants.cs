/*
 * Holds the server base address and the API key as compile-time constants.
 */
namespace Zalraria.Services
{
    public class ZalrariaServiceConstants
    {

        #region Constants
        public const string BaseUrl = "https://account.rideshare.example";
        public const string ApiKey = "YOUR_API_KEY";

        #endregion
    }
}
