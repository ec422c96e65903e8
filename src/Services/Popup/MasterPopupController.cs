using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Zalraria.Services.Request;

namespace Zalraria.Services.Popup
{
    /// <summary>
    /// Keeps the master popup file (one popup definition per key, such as "tour" or "explora"),
    /// downloaded once per app run.
    /// </summary>
    public class MasterPopupController
    {
        public const string MasterFileUrl = "https://storage.googleapis.com/zalraria_app/popups/master.json";

        private IRequestService _requestService;
        private JObject _masterFile;

        public MasterPopupController(IRequestService requestService)
        {
            _requestService = requestService;
        }

        public async Task GetMasterFileJsonWEB()
        {
            var json = await _requestService.GetJsonDataFromStream(MasterFileUrl);
            _masterFile = JObject.Parse(json);
        }

        /// <summary>
        /// The popup definition under key as JSON, or an empty string when the file has none.
        /// </summary>
        public async Task<string> GetData(string key)
        {
            if (_masterFile == null)
            {
                await GetMasterFileJsonWEB();
            }

            return _masterFile[key]?.ToString() ?? string.Empty;
        }
    }
}
