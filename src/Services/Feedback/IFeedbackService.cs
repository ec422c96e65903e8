/*
 * Sends one RideFeedback request; the task completes with no result value.
 */
using Zalraria.Services.Models;
using System.Threading.Tasks;

namespace Zalraria.Services.Feedback
{
    public interface IFeedbackService
    {
        Task SendFeedbackAsync(RideFeedback feedbackRequest);
    }
}
