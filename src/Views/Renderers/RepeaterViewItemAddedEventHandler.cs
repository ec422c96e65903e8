/*
 * Handler signature for item-added events, taking the sender and a RepeaterViewItemAddedEventArgs.
 */
using Xamarin.Forms;

namespace Zalraria.Views.Renderers
{
    public delegate void RepeaterViewItemAddedEventHandler(object sender, RepeaterViewItemAddedEventArgs args);
}
