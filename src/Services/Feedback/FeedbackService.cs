/*
 * Sends ride feedback to the backend. SendFeedbackAsync stamps the request with the current device
 * info, then posts it to a relative endpoint with token authentication.
 */
using System;
using Zalraria.Models;
using System.Threading.Tasks;
using Zalraria.Services.DeviceInfo;
using Zalraria.Services.Models;
using Zalraria.Services.Request;

namespace Zalraria.Services.Feedback
{
    public class FeedbackService : IFeedbackService
    {
        private IRequestService _requestService;
        private IDeviceInfoService _deviceInfoService;

        public FeedbackService(IRequestService requestService,
                               IDeviceInfoService deviceInfoService)
        {
            _requestService = requestService;
            _deviceInfoService = deviceInfoService;
        }

        public async Task SendFeedbackAsync(RideFeedback feedbackRequest)
        {
            var url = "clientes/feedback.json";

            // This replaces any DeviceInfo the caller set and changes the caller's own object, so
            // the posted payload carries this device's data.
            feedbackRequest.DeviceInfo = _deviceInfoService.GetUserDeviceInfo();

            await _requestService.PostAsync<RideFeedback>(url, feedbackRequest, AuthMethodType.Token);
        }

    }
}
