/*
 * Code-behind for a ride-finishing photo page that hosts a camera view and hands it to its view
 * model once one is bound. The constructor decides whether the camera feature is on. Appearing
 * registers the page in AppSettings as the active view, and the view model's close event clears
 * that registration. Pause and Resume switch the camera and the task notifier off and on around
 * app lifecycle changes.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using Zalraria.Controls;
using Zalraria.Helpers;
using Zalraria.Services.Logger;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinishRideTakePhotoView : ContentPage
    {
        /// <summary>
        /// Shared by all instances and reset to unsignaled each time a page is constructed.
        /// </summary>
        public static ManualResetEvent mre = new ManualResetEvent(false);

        private ILoggerService _loggerService;
        private FinishRideTakePhotoViewModel _viewModel;

        public FinishRideTakePhotoView()
        {
            mre.Reset();
            _loggerService = Locator.Instance.Resolve<ILoggerService>();
            _loggerService.TraceAndDebug($"*******(Forms) Creator FinishRideTakePhotoView");

            InitializeComponent();
            _loggerService.TraceAndDebug($"*******(Forms) Creator componentes inicializados");
            
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the global flag is forced on, so the user flag alone decides the next
                // line there.
                AppSettings.FeatureCameraViewEnabled_Global = true;
            }
            
            // The feature is on only when both flags are true, e.g. global true and user false
            // gives false.
            cameraView.FeatureCameraViewEnabled = (AppSettings.FeatureCameraViewEnabled_Global && AppSettings.FeatureCameraViewEnabled_User);
            _loggerService.TraceAndDebug($"*******(Forms) Creator FeatureCameraViewEnabled=>{cameraView.FeatureCameraViewEnabled}");
        }

        protected override void OnAppearing()
        {
            _loggerService.TraceAndDebug($"*******(Forms) OnAppearing FinishRideTakePhotoView");
            base.OnAppearing();
            // Marks this page as the active view. Handle_ViewModel_OnCloseView compares against
            // this exact name.
            AppSettings.ViewActiveName = "FinishRideTakePhotoView";
            AppSettings.ViewActiveObject = this;
            PageHelper.SetSafeInsets(this, SafeAreaContainer, PageHelper.SpacingType.Margin);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "IsVisible")
            {
                _loggerService.TraceAndDebug($"*******(Forms) OnPropertyChanged FinishRideTakePhotoView IsVisible=>{this.IsVisible}");
            }
        }

        protected override void OnDisappearing()
        {
            _loggerService.TraceAndDebug($"*******(Forms) OnDisappearing FinishRideTakePhotoView");
            base.OnDisappearing();
        }

        protected override void OnBindingContextChanged()
        {
            _loggerService.TraceAndDebug($"*******(Forms) OnBindingContextChanged FinishRideTakePhotoView");
            base.OnBindingContextChanged();
            if (BindingContext is FinishRideTakePhotoViewModel)
            {
                // Each bind to a view model of this type subscribes to its close event, marks its
                // notifier running and gives it the camera control.
                _viewModel = BindingContext as FinishRideTakePhotoViewModel;
                _viewModel.OnCloseView += Handle_ViewModel_OnCloseView;
                _viewModel.TaskNotifier.IsRunning = true;
                _viewModel.SetCameraView(this.cameraView);
            }
        }

        void Handle_ViewModel_OnCloseView()
        {
            // Clears the active-view entries only while they still name this page, so a newer
            // page's registration is left alone.
            if (AppSettings.ViewActiveName.Equals("FinishRideTakePhotoView"))
            {
                AppSettings.ViewActiveName = string.Empty;
                AppSettings.ViewActiveObject = null;
                _viewModel.OnCloseView -= Handle_ViewModel_OnCloseView;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            _loggerService.TraceAndDebug($"*******(Forms) OnBackButtonPressed FinishRideTakePhotoView");
            // Returning true consumes the hardware back press, so the page stays open.
            return true;
        }


        public void Pause()
        {
            _loggerService.TraceAndDebug($"*******(Forms) Pause FinishRideTakePhotoView");
            cameraView?.CameraOff();
            // Dereferences _viewModel, so Pause needs a view model bound through
            // OnBindingContextChanged first.
            if (_viewModel.TaskNotifier.IsRunning)
            {
                _viewModel.TaskNotifier.IsRunning = false;
            }
        }

        public void Resume()
        {
            _loggerService.TraceAndDebug($"*******(Forms) Resume FinishRideTakePhotoView HappenedErrorOpeningCamera=>{cameraView.HappenedErrorOpeningCamera}");
            // The camera is not reopened after an earlier open error.
            if (!cameraView.HappenedErrorOpeningCamera)
            {
                cameraView?.CameraOn();
            }
            // The notifier restarts only while AppSettings.CrossMediaActive is set, unlike Pause,
            // which always stops it.
            if (AppSettings.CrossMediaActive)
            {
                _viewModel.TaskNotifier.IsRunning = true;
            }
        }
    }
}
