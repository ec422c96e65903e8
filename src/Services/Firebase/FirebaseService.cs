/*
 * Handles two Firebase-related calls through the shared request service. SaveFireBaseToken wraps a
 * client id and push token in a FirebaseRequest and posts it with token authentication.
 * GetTopicsMessaging downloads a JSON document from a fixed absolute storage address and
 * deserializes it into a FirebaseTopicResponse.
 */
using System;
using System.Threading.Tasks;
using Zalraria.Models;
using Zalraria.Services.Models;
using Zalraria.Services.Request;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Zalraria.Services.Firebase
{
    public class FirebaseService : IFirebaseService
    {
        private IRequestService _requestService;

        public FirebaseService(IRequestService requestService)
        {
            _requestService = requestService;
        }

        public async Task SaveFireBaseToken(string clientId, string token)
        {
            var url = "clientes/save_firebase_token.json";

            var tokenRequest = new FirebaseRequest()
            {
                ClientId = clientId,
                FirebaseToken = token
            };

            await _requestService.PostAsync(url, tokenRequest, AuthMethodType.Token);
        }

        public async Task<FirebaseTopicResponse> GetTopicsMessaging()
        {
            var urlJson = "https://storage.googleapis.com/zalraria_app/firebase/Topics2.json";

            var responseSerializada = await _requestService.GetJsonDataFromStream(urlJson, false);
            // A JSON body of null makes this method return null, and malformed JSON makes
            // DeserializeObject throw to the caller.
            var response = JsonConvert.DeserializeObject<FirebaseTopicResponse>(responseSerializada);

            return response;
        }
    }
}
