// Stand-in for the Mindscape.Raygun4Net package (not served here): the client keeps the user and
// counts the pulse timing events it is given; it sends nothing.
namespace Mindscape.Raygun4Net
{
    public enum RaygunPulseEventType
    {
        SessionStart,
        SessionEnd,
        PageView,
        NetworkRequest
    }

    public class RaygunClient
    {
        public static RaygunClient Current { get; } = new RaygunClient();

        public string ApplicationVersion { get; set; }
        public Messages.RaygunIdentifierMessage UserInfo { get; set; }
        public int PulseEventCount { get; private set; }
        public string LastPulseEvent { get; private set; }

        public void SendPulseTimingEvent(RaygunPulseEventType eventType, string name, long milliseconds)
        {
            PulseEventCount++;
            LastPulseEvent = $"{eventType} {name} {milliseconds} ms";
        }
    }
}

namespace Mindscape.Raygun4Net.Messages
{
    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string user) => Identifier = user;

        public string Identifier { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string FullName { get; set; }
    }
}
