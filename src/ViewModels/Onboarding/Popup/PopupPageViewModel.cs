/*
 * Backs a generic popup: the page binds to CloseCommand and ActionCommand, and whoever opens it
 * can attach ActionOnClose and Action. Each command first pops the popup and then runs its
 * attached command with a null parameter, so callbacks run after the popup is gone. HasButtonClose
 * starts true.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Services.Navigation;
using Zalraria.ViewModels.Base;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding.Popup
{
    public class PopupPageViewModel: BaseViewModel
    {
        private INavigationService _navigationService;

        public PopupPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            return base.InitializeAsync(navigationData);
        }


        private bool _hasButtonClose = true;

        public bool HasButtonClose
        {
            get => _hasButtonClose;
            set => SetProperty(ref _hasButtonClose, value);
        }

        public ICommand ActionOnClose { get; set; }
        public ICommand Action { get; set; }
        
        /// <summary>
        /// A new Command is created on every read, so each binding gets its own instance.
        /// </summary>
        public ICommand CloseCommand => new Command(async () => await ExecuteCloseCommand());

        private async Task ExecuteCloseCommand()
        {
            await _navigationService.PopPopupAsync();

            // Without an attached command, closing only pops the popup.
            if (ActionOnClose != null)
            {
                ActionOnClose.Execute(null);
            }
        }

        public ICommand ActionCommand => new Command(async () => await ExecuteActionCommand());

        private async Task ExecuteActionCommand()
        {
            await _navigationService.PopPopupAsync();

            if (Action != null)
            {
                Action.Execute(null);
            }
        }
    }
}
