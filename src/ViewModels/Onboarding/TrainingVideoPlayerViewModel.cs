/*
 * Plays the tutorial videos one at a time. Initialization takes a video number and sets the title
 * and a source that is either a cached local file or a remote URL. Going to the next video reloads
 * the remaining list from OnboardingHelper, removes the current number, and saves the list as JSON
 * in AppSettings. It then either congratulates the user or asks whether to continue. Continuing
 * loads the first remaining video into this same page, and declining closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Extensions.Onboarding;
using Zalraria.Helpers;
using Zalraria.Models;
using Zalraria.Services.Models;
using Zalraria.ViewModels.Base;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class TrainingVideoPlayerViewModel : OnboardingBaseViewModel
    {
        public int VideoNumber;
        public List<int> TrainingVideosRemaining;

        Uri _mediaElementSource;
        public Uri MediaElementSource
        {
            get => _mediaElementSource;
            set => SetProperty(ref _mediaElementSource, value);
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // Convert.ToInt32 turns a null value into 0 and throws on text that is not a number.
            VideoNumber = Convert.ToInt32(navigationData);
            await GetVideoSource();
            await base.InitializeAsync(navigationData);
        }

        #region Play video command

        public ICommand PlayVideoCommand => new Command<short>(
            async (i) => await ExecutePlayVideoCommand(i)
        );

        async Task ExecutePlayVideoCommand(int videoNumber)
        {
            // Pushes another player page rather than reusing this one.
            await NavigationService.NavigateToAsync<TrainingVideoPlayerViewModel>(videoNumber);
        }

        #endregion

        #region GoToNextVideo command

        public ICommand GoToNextVideoCommand => new Command(
            async () =>
            {
                // The work inside is queued with BeginInvokeOnMainThread and not awaited, so
                // IsBusy returns to false once it is queued, not when the dialogs close.
                IsBusy = true;
                await ExecuteGoToNextVideoAsync();
                IsBusy = false;
            },
            () => !IsBusy);

        async Task ExecuteGoToNextVideoAsync()
        {
            var canExecute = await CanExecuteRide();
            if (!canExecute)
            {
                return;
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                #region remove watched video
                // The list is reloaded from storage each time, so it includes changes saved by
                // other pages.
                TrainingVideosRemaining = OnboardingHelper.GetTutorialVideosRemaining();
                #endregion
                try
                {
                    await MarkVideoAsWatched();
                    
                    bool answer = false;
                    // For example, with remaining [2, 3] and current 2, removal leaves [3], so the
                    // user is asked, and "Sí" loads video 3. With [2] alone, the list becomes
                    // empty: the user gets the alert, answer stays false, and the page closes.
                    if (!TrainingVideosRemaining.Any())
                    {
                        await DialogService.ShowAlertAsync("¡Felicidades! Ahora ya sabes cómo usar Zalraria.", "Tutorial completado", "OK");
                    }
                    else
                    {
                        answer = await DialogService.ShowConfirmAsync("¿Quieres ver la siguiente lección?", "¡Lección completada!", "Sí", "Regresar a videos");
                    }
                
                    if (!answer)
                    {
                        await ExecuteClosePageCommand();
                        return;
                    }

                    if (TrainingVideosRemaining.Any())
                    {
                        VideoNumber = TrainingVideosRemaining[0];
                        await GetVideoSource();
                    }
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
            });
        }

        async Task MarkVideoAsWatched()
        {
            // Remove drops the VideoNumber entry if one exists, or does nothing otherwise.
            TrainingVideosRemaining.Remove(VideoNumber);
            // Persists the shortened list as a JSON array, for example "[3]".
            AppSettings.TrainingVideosRemaining = JsonConvert.SerializeObject(TrainingVideosRemaining);
        }
        #endregion

        public async Task GetVideoSource()
        {
            // VideoNumber indexes both tutorial lists, so it must be in range for them.
            Title = TutorialVideos.VideoTitleList[VideoNumber];
            
            string srcFile = await FileCache.CheckCache(TutorialVideos.VideoUrlList[VideoNumber]);
            
            // An empty cache result falls back to the base URL joined with the list entry. Any
            // other result is used as the source as it is.
            MediaElementSource = new Uri(srcFile == ""
                ? $"{TutorialVideos.VideoBaseUrl}{TutorialVideos.VideoUrlList[VideoNumber]}"
                : srcFile);
        }

        #region ClosePage command

        public ICommand ClosePageCommand => new Command(
            async () =>
            {
                // Same busy guard as the next-video command, but here the pop is awaited before
                // IsBusy clears.
                IsBusy = true;
                await ExecuteClosePageCommand();
                IsBusy = false;
            },
            () => !IsBusy);

        async Task ExecuteClosePageCommand()
        {
            await NavigationService.PopModalAsync();
        }

        #endregion
    }
}
