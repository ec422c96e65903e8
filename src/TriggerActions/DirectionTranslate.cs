/*
 * Four directions for translate trigger actions; Up is 0 and is the default.
 */
namespace Zalraria.TriggerActions
{
    public enum DirectionTranslate
    {
        Up,
        Down,
        Left,
        Right
    }
}
