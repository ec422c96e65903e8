using System;
using Xamarin.Forms;

namespace Zalraria.Views.Renderers
{
    /// <summary>
    /// The view the repeater created and the item it shows.
    /// </summary>
    public class RepeaterViewItemAddedEventArgs : EventArgs
    {
        public RepeaterViewItemAddedEventArgs(View view, object model)
        {
            View = view;
            Model = model;
        }

        public View View { get; }
        public object Model { get; }
    }
}
