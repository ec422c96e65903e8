/*
 * Pairs a command name with an untyped object payload.
 */
namespace Zalraria.Services.ScooterController
{
    #region McLaren
    public class ScooterCommand
    {
        public ScooterCommandName CommandName { get; set; }
        public object Data { get; set; }
    }
    #endregion
}
