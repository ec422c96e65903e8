/*
 * Menu entry that can be data-bound. Every property except AfterNavigationAction raises
 * PropertyChanged from its setter, so a bound view refreshes when the entry changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Zalraria.Models
{
    public class MenuItem : BindableObject
    {
        private string _title;

        public string Title
        {
            get => _title;
            set { _title = value; OnPropertyChanged(); }
        }

        private MenuItemType _menuItemType;

        public MenuItemType MenuItemType
        {
            get => _menuItemType;
            set { _menuItemType = value; OnPropertyChanged(); }
        }

        private Type _viewModelType;

        public Type ViewModelType
        {
            get => _viewModelType;
            set { _viewModelType = value; OnPropertyChanged(); }
        }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get => _isEnabled;
            set { _isEnabled = value; OnPropertyChanged(); }
        }

        private object _params;

        public object Params
        {
            get => _params;
            set { _params = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Plain auto-property with no change notification; assigning it raises no PropertyChanged.
        /// </summary>
        public Func<Task> AfterNavigationAction { get; set; }

        private List<MenuOption> _options;

        /// <summary>
        /// Only assigning a new list raises PropertyChanged. Adding to or removing from the
        /// existing list does not, since List&lt;T&gt; sends no change events.
        /// </summary>
        public List<MenuOption> Options
        {
            get => _options;
            set { _options = value; OnPropertyChanged(); }
        }

        private string _icon;

        public string Icon
        {
            get => _icon;
            set { _icon = value; OnPropertyChanged(); }
        }
    }
}
