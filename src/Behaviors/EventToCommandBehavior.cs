/*
 * Turns any named event of a view into a command call. On attach, the event is found by
 * reflection, and a delegate of that event's own handler type is built over OnEvent and added to
 * the view; detach removes it. The behavior copies the view's BindingContext and follows its
 * changes, since a behavior does not inherit its view's context and its Command and
 * CommandParameter bindings would otherwise not resolve.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.Behaviors
{
    /// <summary>
    /// Runs Command when the attached view raises the event named EventName. The parameter is
    /// CommandParameter when set, else the event arguments passed through Converter when set, else
    /// the event arguments. Bindings resolve against the view's BindingContext.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));
        public static readonly BindableProperty ConverterProperty = BindableProperty.Create(nameof(Converter), typeof(IValueConverter), typeof(EventToCommandBehavior));

        /// <summary>
        /// _eventInfo and _handler are kept so detach removes exactly the delegate that attach
        /// added, and _view is kept so the context handler can read the new context.
        /// </summary>
        View _view;
        EventInfo _eventInfo;
        Delegate _handler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public IValueConverter Converter
        {
            get { return (IValueConverter)GetValue(ConverterProperty); }
            set { SetValue(ConverterProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            // Copied before anything else so bindings resolve even if the context never changes
            // afterwards.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;

            // EventName must already be set when the behavior is attached; a name the view's type
            // does not expose throws here.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventToCommandBehavior: no event '{EventName}' on {bindable.GetType().Name}");
            // Binding OnEvent works for any event type because its (object, object) parameters
            // accept every sender and event-argument type.
            _handler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            _eventInfo?.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            BindingContext = null;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _view.BindingContext;
        }

        void OnEvent(object sender, object eventArgs)
        {
            if (Command == null)
                return;

            // A set CommandParameter wins even over a Converter; for example, with neither set, an
            // ItemTapped event passes its ItemTappedEventArgs unchanged.
            var parameter = CommandParameter
                ?? (Converter != null ? Converter.Convert(eventArgs, typeof(object), null, null) : eventArgs);
            if (Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
    }
}
