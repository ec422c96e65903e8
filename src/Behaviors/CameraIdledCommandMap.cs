/*
 * Lets a view model react when a Map's camera comes to rest by attaching an ICommand to the map.
 * Setting the command subscribes one shared static handler to CameraIdled. On each event, that
 * handler reads the command back from the sender and passes it the resting camera position.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Zalraria.Behaviors
{
    /// <summary>
    /// Attached command run with the map's CameraPosition each time the camera comes to rest.
    /// </summary>
    public static class CameraIdledCommandMap
    {
        public static readonly BindableProperty CameraIdledCommandProperty = BindableProperty.CreateAttached(
            "CameraIdledCommand", typeof(ICommand), typeof(CameraIdledCommandMap), null, propertyChanged: OnCommandChanged);

        public static ICommand GetCameraIdledCommand(BindableObject view) => (ICommand)view.GetValue(CameraIdledCommandProperty);

        public static void SetCameraIdledCommand(BindableObject view, ICommand value) => view.SetValue(CameraIdledCommandProperty, value);

        static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Map map))
                return;
            // Unsubscribing before subscribing keeps at most one subscription per map when the
            // command is replaced, and setting null leaves the map with none.
            map.CameraIdled -= OnCameraIdled;
            if (newValue != null)
                map.CameraIdled += OnCameraIdled;
        }

        static void OnCameraIdled(object sender, CameraIdledEventArgs e)
        {
            var command = GetCameraIdledCommand((BindableObject)sender);
            if (command != null && command.CanExecute(e.Position))
                command.Execute(e.Position);
        }
    }
}
