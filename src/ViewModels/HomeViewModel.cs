/*
 * Drives the onboarding carousel and the entry point into signup. The constructor fills four fixed
 * slides, each holding an image resource name, a title and a body text, and exposes them through
 * HomeViewItems. A single command moves on to the phone-number signup page, guarded by the shared
 * TaskNotifier flag.
 */
using Zalraria.Services.Location;
using Zalraria.ViewModels.Base;
using Zalraria.ViewModels.Signup;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// One carousel slide: a plain data holder that raises no property-change events of its
        /// own, so editing an existing item's fields will not notify the view.
        /// </summary>
        public class HomeViewItem
        {
            public string Image { get; set; }
            public string Title { get; set; }
            public string Content { get; set; }
        }

        private ObservableCollection<HomeViewItem> _homeViewItems;

        public ObservableCollection<HomeViewItem> HomeViewItems
        {
            get { return _homeViewItems; }
            set { SetProperty(ref _homeViewItems, value); }
        }

        public HomeViewModel()
        {
            var homeViewItems = new ObservableCollection<HomeViewItem>();
            homeViewItems.Add(new HomeViewItem() { Image = "home_view_slide01", Title = "Llega feliz a tu destino", Content = "A donde quieras, el tiempo que quieras, desde $1 el minuto" });
            homeViewItems.Add(new HomeViewItem() { Image = "home_view_slide02", Title = "Es fácil y práctico", Content = "Incluye seguro, cascos y clase de manejo gratis" });
            homeViewItems.Add(new HomeViewItem() { Image = "home_view_slide03", Title = "Usa tu tiempo en lo que más te gusta", Content = "E-moto: eléctrico, rápido, ecológico" });
            homeViewItems.Add(new HomeViewItem() { Image = "home_view_slide04", Title = "Regístrate, checa el mapa,", Content = "y ubica tu scooter más cercano." });
            // The whole collection is assigned at once through SetProperty, so the view receives a
            // single change notification instead of one per slide.
            HomeViewItems = homeViewItems;
        }

        public override Task InitializeAsync(object navigationData)
        {
            return base.InitializeAsync(navigationData);
        }

        public ICommand GotoEnterMobileNumberCommand =>
            new Command(async () =>
            {
                // Ignores the tap while any flagged task runs, so a double tap cannot push the
                // signup page twice; unlike the photo step commands, this one does not set IsBusy.
                if (TaskNotifier.IsRunning)
                {
                    return;
                }
                TaskNotifier.IsRunning = true;
                await GotoEnterMobileNumberExecuteAsync();
                TaskNotifier.IsRunning = false;
            });

        private async Task GotoEnterMobileNumberExecuteAsync()
        {
            await NavigationService.NavigateToAsync<SignupPhoneNumberViewModel>();
        }
    }
}
