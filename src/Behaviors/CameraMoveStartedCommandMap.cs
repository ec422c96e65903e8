/*
 * Attaches an ICommand to a Map that runs whenever the camera starts to move. It uses the same
 * attach, detach and lookup pattern as the camera-idled map, but the command receives a boolean
 * instead of a position.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Zalraria.Behaviors
{
    /// <summary>
    /// Attached command run with e.IsGesture (true when the person moved the map) each time the
    /// map's camera starts moving.
    /// </summary>
    public static class CameraMoveStartedCommandMap
    {
        public static readonly BindableProperty CameraMoveStartedCommandProperty = BindableProperty.CreateAttached(
            "CameraMoveStartedCommand", typeof(ICommand), typeof(CameraMoveStartedCommandMap), null, propertyChanged: OnCommandChanged);

        public static ICommand GetCameraMoveStartedCommand(BindableObject view) => (ICommand)view.GetValue(CameraMoveStartedCommandProperty);

        public static void SetCameraMoveStartedCommand(BindableObject view, ICommand value) => view.SetValue(CameraMoveStartedCommandProperty, value);

        static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Map map))
                return;
            // Removing before adding means setting the command twice still leaves one handler, so
            // Execute runs once per move; a null command removes the handler.
            map.CameraMoveStarted -= OnCameraMoveStarted;
            if (newValue != null)
                map.CameraMoveStarted += OnCameraMoveStarted;
        }

        static void OnCameraMoveStarted(object sender, CameraMoveStartedEventArgs e)
        {
            // The command is read from the map when the event fires, so rebinding it takes effect
            // without resubscribing.
            var command = GetCameraMoveStartedCommand((BindableObject)sender);
            if (command != null && command.CanExecute(e.IsGesture))
                command.Execute(e.IsGesture);
        }
    }
}
