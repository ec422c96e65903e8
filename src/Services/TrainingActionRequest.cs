/*
 * Carries one training action for a client: the onboarding step, the action and training type
 * text, an event id and a completed lesson index.
 */
namespace Zalraria.Services
{
    using Newtonsoft.Json;
    using Zalraria.Models.Onboarding;

    public class TrainingActionRequest
    {
        public OnboardingStep OnboardingStep { get; set; }
        public string ClientId { get; set; }
        public string Action { get; set; }
        public string TrainingType { get; set; }
        public int EventId { get; set; }
        public int LessonIndexCompleted { get; set; }
    }
}
