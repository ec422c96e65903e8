/*
 * Helpers for events and bindable properties: a generic EventArgs that carries one value, a typed
 * wrapper over BindableObject.GetValue, and invoke helpers that do nothing when no handler is
 * attached.
 */
using System;

namespace Zalraria.Extensions
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    public static class GetValueExtensions
    {
        public static T GetValue<T>(this Xamarin.Forms.BindableObject bindableObject, Xamarin.Forms.BindableProperty property)
        {
            // The cast throws InvalidCastException when the stored value is not a T.
            return (T)bindableObject.GetValue(property);
        }
    }

    public static class EventExtensions
    {
        public static void Invoke<T>(this EventHandler<EventArgs<T>> handler, object sender, T value)
        {
            handler?.Invoke(sender, new EventArgs<T>(value));
        }

        public static bool TryInvoke<T>(this EventHandler<T> handler, System.Object sender, T args) where T : EventArgs
        {
            EventHandler<T> eh = handler;
            // The return value tells the caller whether any handler ran.
            if (eh == null)
                return false;
            eh(sender, args);
            return true;
        }
    }
}
