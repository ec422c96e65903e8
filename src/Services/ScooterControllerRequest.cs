/*
 * Describes a command request for one scooter by its id and a client id, with a sequence of
 * commands, a flag and a retry count.
 */
using System.Collections.Generic;
using Zalraria.Services;
using Zalraria.Services.ScooterController;

namespace Zalraria.Services
{
    public class ScooterControllerRequest
    {
        public int ScooterId { get; set; }
        public string ClientId { get; set; }
        public IEnumerable<ScooterCommand> ScooterCommands { get; set; }
        public bool IsDuplo { get; set; }
        public int RetryCount { get; set; }
    }
}
