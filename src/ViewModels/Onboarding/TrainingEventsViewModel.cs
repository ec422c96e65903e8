/*
 * Lists in-person training events. On initialization, events are fetched from the profile service,
 * copied into ListEvents, and then grouped by date into EventsGrouped for the view, with
 * ShowNoEventsNotice set when the fetch returns nothing. Selecting an event opens its details
 * modally unless the event is full. Network errors show the exception message, other errors show a
 * generic alert, and both are reported. IsBusy is always cleared afterward.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Extensions.Onboarding;
using Zalraria.Helpers;
using Zalraria.Models;
using Zalraria.Models.External;
using MvvmHelpers;
using Zalraria.Services.Models;
using Zalraria.ViewModels.Base;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class TrainingEventsViewModel : OnboardingBaseViewModel
    {
        public ObservableRangeCollection<TrainingEvent> Events { get; set; }
            = new ObservableRangeCollection<TrainingEvent>();

        public ObservableRangeCollection<TrainingEvent> ListEvents { get; set; } 
            = new ObservableRangeCollection<TrainingEvent>();

        public ObservableRangeCollection<MvvmHelpersGrouping<string, TrainingEvent>> EventsGrouped { get; set; } 
                = new ObservableRangeCollection<MvvmHelpersGrouping<string, TrainingEvent>>();
        
        private bool _showNoEventsNotice;
        public bool ShowNoEventsNotice
        {
            get => _showNoEventsNotice;
            set => SetProperty(ref _showNoEventsNotice, value);
        }
        
        #region InitializeCommamd
        
        /// <summary>
        /// Events load before the base initialization, which receives true instead of the
        /// navigation data.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            await ExecuteLoadTrainingEventsCommandAsync();
            await base.InitializeAsync(true);
        }

        #endregion

        #region LoadTrainingEvents command

        async Task ExecuteLoadTrainingEventsCommandAsync()
        {
            // When this gate fails, nothing loads and the lists keep their previous contents.
            var canExecute = await CanExecute();
            if (!canExecute)
                return;

            try
            {
                IsBusy = true;

                var trainingEvents = await ProfileService.GetTrainingEvents();
                // ReplaceRange fills the bound list in place rather than swapping collections.
                ListEvents.ReplaceRange(trainingEvents);
                // An empty result shows the notice. Three events, for example, hide it.
                ShowNoEventsNotice = ListEvents?.Count == 0;
                // Grouping runs after the replace, so EventsGrouped always reflects the latest
                // ListEvents.
                SortTrainingEvents();

            }
            catch (HttpRequestException httpEx)
            {
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
                await LoggerService.SendReport(httpEx);
            }
            catch (Exception ex)
            {
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
                await LoggerService.SendReport(ex);
            }
            finally
            {
                // Cleared in finally, so a failed load does not leave the page stuck as busy.
                IsBusy = false;
            }
        }
        #endregion

        #region LoadEventDetails command

        public ICommand LoadEventsDetailsCommand => new Command<TrainingEvent>(async (trainingEvent) =>
            await ExecuteLoadEventDetailsAsync(trainingEvent));

        public async Task ExecuteLoadEventDetailsAsync(TrainingEvent trainingEvent)
        {
            // A null parameter from the binding is ignored.
            if (trainingEvent == null)
            {
                return;
            }

            // A full event shows a toast and does not open details.
            if (trainingEvent.IsFull())
            {
                DialogService.ShowToast("Cupo lleno.");
                return;
            }

            await NavigationService.NavigateToModalAsync<TrainingEventDetailsViewModel>(trainingEvent);
        }

        #endregion
        
        #region Sort

        void SortTrainingEvents()
        {
            EventsGrouped.ReplaceRange(ListEvents.FilterAndGroupByDate());
        }
        #endregion

        #region CloseCommand

        /// <summary>
        /// The execute check reads !IsBusy, and IsBusy is held true only while the modal is being
        /// popped.
        /// </summary>
        public ICommand CloseCommand => new Command(
            async () =>
            {
                IsBusy = true;
                await NavigationService.PopModalAsync();
                IsBusy = false;
            },
            () => !IsBusy);

        #endregion
    }
}
