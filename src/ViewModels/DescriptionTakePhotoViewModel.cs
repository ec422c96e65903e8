/*
 * Shows the step before the ride-ending photo. It reads two permission flags and a title and
 * description from the navigation data. It flags whether the ride view model holds a
 * recommendation image. From there the user can close the modal or continue to the photo step.
 * Continuing asks for each permission not yet granted, one at a time, and only when both are
 * granted does it replace this modal with the photo-taking modal. Both commands check and set the
 * shared TaskNotifier.IsRunning flag, so a tap is ignored while another flagged task runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Helpers;
using Zalraria.ViewModels.Base;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Zalraria.ViewModels
{
    public class DescriptionTakePhotoViewModel : BaseViewModel
    {
        private bool _suggestionImageExist;
        private bool _showSuggestionImage;
        private string _titleText;
        private string _descriptionText;
        private bool _hasPermissionCamera;
        private bool _hasPermissionStorage;
        /// <summary>
        /// Resolved through Locator on every access instead of being held in a field.
        /// </summary>
        private RideViewModel _rideViewModel => Locator.Instance.Resolve<RideViewModel>();
        private MainMapViewModel _mmvm => Locator.Instance.Resolve<MainMapViewModel>();

        public DescriptionTakePhotoViewModel()
        {
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // navigationData must be a List<object> with at least four entries in this order:
            // camera flag, title, description, storage flag. Any other type makes navData null and
            // the indexing throws, and wrong element types throw on the casts.
            var navData = navigationData as List<object>;
            HasPermissionCamera = (bool)navData[0];
            TitleText = (string)navData[1];
            DescriptionText = (string)navData[2];
            HasPermissionStorage = (bool)navData[3];
            // A null, empty or whitespace-only image source counts as no suggestion image.
            SuggestionImageExists = !string.IsNullOrWhiteSpace(_rideViewModel.RecommendationImageSource);
            // ShowSuggestionImage is only ever set to true here, so when no image exists it keeps
            // whatever value it already had.
            if (SuggestionImageExists)
            {
                ShowSuggestionImage = true;
            }
            // The base initializer gets null, not the navigation data.
            await base.InitializeAsync(null);
        }

        public string TitleView => "Termina tu viaje";

        /// <summary>
        /// Bool that determines if a suggestion Image exists or not
        /// </summary>
        public bool SuggestionImageExists
        {
            get { return _suggestionImageExist; }
            set { SetProperty(ref _suggestionImageExist, value); }
        }

        /// <summary>
        /// Bool that determines if the user see the suggestion image or the take photo section
        /// </summary>
        public bool ShowSuggestionImage
        {
            get { return _showSuggestionImage; }
            set { SetProperty(ref _showSuggestionImage, value); }
        }

        public string TitleText
        {
            get { return _titleText; }
            set { SetProperty(ref _titleText, value); }
        }

        public string DescriptionText
        {
            get { return _descriptionText; }
            set { SetProperty(ref _descriptionText, value); }
        }

        public bool HasPermissionCamera
        {
            get { return _hasPermissionCamera; }
            set { SetProperty(ref _hasPermissionCamera, value); }
        }

        public bool HasPermissionStorage
        {
            get { return _hasPermissionStorage; }
            set { SetProperty(ref _hasPermissionStorage, value); }
        }

        /// <summary>
        /// A new Command instance is built on each read of this property.
        /// </summary>
        public ICommand CloseCommand =>
            new Command(async () =>
            {
                // The IsRunning flag is shared across view models, so a close tap is dropped while
                // any other flagged task is still running.
                if (TaskNotifier.IsRunning)
                {
                    return;
                }

                IsBusy = true;
                TaskNotifier.IsRunning = true;
                await ExecuteCloseAsync();
                TaskNotifier.IsRunning = false;
                IsBusy = false;
            });

        public async Task ExecuteCloseAsync()
        {
            await NavigationService.PopModalAsync();
        }

        public ICommand OpenCameraCommand =>
            new Command(async () =>
            {

                if (TaskNotifier.IsRunning)
                {
                    return;
                }
                IsBusy = true;
                TaskNotifier.IsRunning = true;
                // Passes false explicitly, so this command always opens the photo step with
                // showSuggestionImage false; the parameter's default of true only applies to
                // callers that omit it.
                await OpenCameraAsync(false);
                TaskNotifier.IsRunning = false;
                IsBusy = false;
            });



        /// <summary>
        /// Camera permission is checked before storage; if the camera is refused, a 3000 toast is
        /// shown and storage is never requested. This modal is popped before the photo modal is
        /// pushed, so the new modal replaces it instead of stacking on top.
        /// </summary>
        private async Task OpenCameraAsync(bool showSuggestionImage = true)
        {
            if (!HasPermissionCamera)
            {
                HasPermissionCamera = await PermissionsHelper.RequestPermissionAsync(Permission.Camera);
                if (!HasPermissionCamera)
                {
                    DialogService.ShowToast("Es necesario que tomes una foto de tu scooter bien estacionado para terminar tu viaje.", 3000);
                    return;
                }
            }
            if (!HasPermissionStorage)
            {
                HasPermissionStorage = await PermissionsHelper.RequestPermissionAsync(Permission.Storage);
                if (!HasPermissionStorage)
                {
                    DialogService.ShowToast("Es necesario que tomes una foto de tu scooter bien estacionado para terminar tu viaje.", 3000);
                    return;
                }
            }
            await NavigationService.PopModalAsync();
            await NavigationService.NavigateToModalAsync<FinishRideTakePhotoViewModel>(showSuggestionImage);
        }
    }
}
