/*
 * Saves a client's Firebase messaging token and fetches the FirebaseTopicResponse that
 * INotificationService.SuscribeToTopics accepts.
 */
using Zalraria.Services.Models;
using System.Threading.Tasks;

namespace Zalraria.Services.Firebase
{
    public interface IFirebaseService
    {
        Task SaveFireBaseToken(string ClientId, string Token);
        Task<FirebaseTopicResponse> GetTopicsMessaging();
    }
}
