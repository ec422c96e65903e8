/*
 * Frame subclass with no added members; its empty constructor keeps the base Frame defaults.
 */
using Xamarin.Forms;

namespace Zalraria.Views.Renderers
{
    public class CustomFrame:Frame
    {
        public CustomFrame()
        {
        }
    }
}
