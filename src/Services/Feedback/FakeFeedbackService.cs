/*
 * Stands in for the feedback sender: SendFeedbackAsync ignores its argument, sends nothing and
 * returns an already completed task.
 */
using System.Threading.Tasks;
using Zalraria.Models;

namespace Zalraria.Services.Feedback
{
    public class FakeFeedbackService : IFeedbackService
    {

        public FakeFeedbackService()
        {
        }
        public Task SendFeedbackAsync(Services.Models.RideFeedback feedbackRequest)
        {
            return Task.FromResult(false);
        }
    }
}
