/*
 * Declares the HTTP client contract: typed GET, POST and PUT with a chosen auth method, plus raw
 * JSON read from a URL with an optional cache.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Zalraria.Services.Request
{
    /// <summary>
    /// Token is 0 and is the default on every typed call; None is 3.
    /// </summary>
    public enum AuthMethodType
    {
        Token,
        ApiKey,
        RaygunApiKey,
        None
    }
    public interface IRequestService
    {
        Task<TResult> GetAsync<TResult>(string endpoint, string query = null, AuthMethodType authMethod = AuthMethodType.Token, string baseUrl = "");
        /// <summary>
        /// The single-type overloads send and receive the same type; the two-type overloads let the
        /// request and result types differ.
        /// </summary>
        Task<TResult> PostAsync<TResult>(string endpoint, TResult data, AuthMethodType authMethod = AuthMethodType.Token);
        Task<TResult> PostAsync<TRequest, TResult>(string endpoint, TRequest data, AuthMethodType authMethod = AuthMethodType.Token);
        Task<TResult> PutAsync<TResult>(string endpoint, TResult data, AuthMethodType authMethod = AuthMethodType.Token);
        Task<TResult> PutAsync<TRequest, TResult>(string endpoint, TRequest data, AuthMethodType authMethod = AuthMethodType.Token);
        Task<string> GetJsonDataFromStream(string url, bool useCache = false);
    }
}
