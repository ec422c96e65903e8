using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zalraria.Services.Request;

namespace Zalraria.Services.Spreedly
{
    /// <summary>
    /// Tokenizes a card with Spreedly, so the card number never reaches the app's backend.
    /// </summary>
    public class SpreedlyService : ISpreedlyService
    {
        private static readonly HttpClient _httpClient = RequestHelper.GetHttpClient();

        public async Task<SpreedlyTransactionResponse> AddPaymentMethodAsync(SpreedlyPaymentMethodRequest request)
        {
            var uri = RequestHelper.BuildPath("payment_methods.json", $"environment_key={ApiKeys.SpreedlyEnvironmentKey}", ApiKeys.SpreedlyBaseUrl);
            var requestMessage = RequestHelper.BuildRequest(HttpMethod.Post, uri, AuthMethodType.None, JsonConvert.SerializeObject(request));

            var response = await _httpClient.SendAsync(requestMessage);
            var responseString = await response.Content.ReadAsStringAsync();

            // Spreedly answers a card it can't tokenize with an error status and its reasons.
            if (!response.IsSuccessStatusCode)
            {
                throw new SpreedlyException(responseString);
            }

            return JsonConvert.DeserializeObject<SpreedlyTransactionResponse>(responseString);
        }
    }
}
