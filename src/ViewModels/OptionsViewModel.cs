/*
 * Lists the submenu options of the MenuItem it is opened with. When an option is selected, it
 * navigates to that option's target view model. A flag drops further taps while a navigation is
 * still in progress.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Models;
using Zalraria.ViewModels.Onboarding;
using Xamarin.Forms;
using MenuItem = Zalraria.Models.MenuItem;

namespace Zalraria.ViewModels
{
    public class OptionsViewModel : BaseViewModel
    {
        private ObservableCollection<MenuOption> _elements;
        public ObservableCollection<MenuOption> Elements
        {
            get => _elements;
            set => SetProperty(ref _elements, value);
        }

        private bool _isNavigating;

        public override Task InitializeAsync(object navigationData)
        {

            // Any other navigation data triggers an immediate navigation back. Title then becomes
            // null because the as cast fails.
            if (navigationData is MenuItem)
            {
                var options = new ObservableCollection<MenuOption>(((MenuItem)navigationData).Options);
                _elements = options;
            }
            else
                NavigationService.NavigateBackAsync();

            Title = (navigationData as MenuItem)?.Title;

            ForceBindablePropsRefresh();

            return base.InitializeAsync(navigationData);
        }

        public ICommand MenuItemSelectedCommand => new Command<MenuOption>(OnSelectMenuItem);

        private async void OnSelectMenuItem(MenuOption item)
        {
            if (_isNavigating)
                return;

            _isNavigating = true;

            // These three targets open modally and receive the whole MenuOption. Every other
            // target is pushed with only item.Params.
            if (item.TargetType == typeof(TrainingVideoHubViewModel) ||
                item.TargetType == typeof(TrainingEventsViewModel) ||
                item.TargetType == typeof(WalkthroughViewModel))
                await NavigationService.NavigateToModalAsync(item.TargetType, item);
            else
                await NavigationService.NavigateToAsync(item.TargetType, item.Params);

            // The flag is reset only after the awaited navigation, so a selection made during it
            // is ignored.
            _isNavigating = false;
        }

    }
}
