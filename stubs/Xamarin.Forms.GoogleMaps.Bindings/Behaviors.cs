// Stand-in for the Xamarin.Forms.GoogleMaps.Bindings package (not served here): the behaviours
// that bind a Map's pins and taps to a view model. Each follows the map's BindingContext.
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Xamarin.Forms.GoogleMaps.Bindings
{
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, System.EventArgs e) => BindingContext = AssociatedObject.BindingContext;
    }

    /// <summary>Runs Command with the event's arguments, when it can execute.</summary>
    public abstract class EventToCommandBehaviorBase : BehaviorBase<Map>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehaviorBase));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected void Run(object args)
        {
            if (Command?.CanExecute(args) == true)
                Command.Execute(args);
        }
    }

    public class PinClickedToCommandBehavior : EventToCommandBehaviorBase
    {
        protected override void OnAttachedTo(Map map) { base.OnAttachedTo(map); map.PinClicked += OnPinClicked; }
        protected override void OnDetachingFrom(Map map) { map.PinClicked -= OnPinClicked; base.OnDetachingFrom(map); }

        void OnPinClicked(object sender, PinClickedEventArgs e) => Run(e);
    }

    public class MapClickedToCommandBehavior : EventToCommandBehaviorBase
    {
        protected override void OnAttachedTo(Map map) { base.OnAttachedTo(map); map.MapClicked += OnMapClicked; }
        protected override void OnDetachingFrom(Map map) { map.MapClicked -= OnMapClicked; base.OnDetachingFrom(map); }

        void OnMapClicked(object sender, MapClickedEventArgs e) => Run(e);
    }

    /// <summary>Hands the map's own Pins collection to Value (bound one way to source), so the view
    /// model adds and removes the map's pins directly.</summary>
    public class BindingPinsBehavior : BehaviorBase<Map>
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(ObservableCollection<Pin>), typeof(BindingPinsBehavior), defaultBindingMode: BindingMode.OneWayToSource);

        public ObservableCollection<Pin> Value
        {
            get => (ObservableCollection<Pin>)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnAttachedTo(Map bindable)
        {
            base.OnAttachedTo(bindable);
            Value = (ObservableCollection<Pin>)bindable.Pins;
        }
    }
}
