/*
 * Attaches an ICommand to a ListView that runs with the tapped item. One static handler serves
 * every list and finds the command on the sender at tap time.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.Behaviors
{
    /// <summary>
    /// Attached command run with the tapped item of a ListView; the row's selection is cleared
    /// afterwards so the same row can be tapped again.
    /// </summary>
    public static class ItemTappedCommandListView
    {
        public static readonly BindableProperty ItemTappedCommandProperty = BindableProperty.CreateAttached(
            "ItemTappedCommand", typeof(ICommand), typeof(ItemTappedCommandListView), null, propertyChanged: OnCommandChanged);

        public static ICommand GetItemTappedCommand(BindableObject view) => (ICommand)view.GetValue(ItemTappedCommandProperty);

        public static void SetItemTappedCommand(BindableObject view, ICommand value) => view.SetValue(ItemTappedCommandProperty, value);

        static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is ListView listView))
                return;
            // Removing before adding keeps one handler per list when the command is replaced, and
            // a null command leaves none.
            listView.ItemTapped -= OnItemTapped;
            if (newValue != null)
                listView.ItemTapped += OnItemTapped;
        }

        static void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var listView = (ListView)sender;
            var command = GetItemTappedCommand(listView);
            if (command != null && command.CanExecute(e.Item))
                command.Execute(e.Item);
            // Runs whether or not the command executed, so the row is deselected after every tap.
            listView.SelectedItem = null;
        }
    }
}
