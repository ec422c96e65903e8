/*
 * Renders the shared camera control on Android by creating a native camera view and wiring the two
 * together. OnElementChanged builds the native control once, unless the element has the camera
 * feature turned off. It then points the native view's callbacks at the element's handlers and
 * gives the element OpenCamera, CloseCamera and a capture handler to call back. When an element is
 * replaced, the old wiring is cleared before the new element is attached. Disposal closes the
 * camera if the native view reports it open.
 */
using Android.Content;
using System;
using Xamarin.Forms.Platform.Android;
using Zalraria.Controls;
using Zalraria.ViewModels.Base;
using Zalraria.Services.Logger;
using System.Threading.Tasks;
using Zalraria.Interfaces;

namespace Zalraria.Droid.Renderers.CameraView
{
    public class CameraViewRenderer : ViewRenderer<Controls.CameraView, CameraView>
    {
        private CameraView _cameraViewAndroid;
        private Controls.CameraView _cameraViewForms;
        private ILoggerService _loggerService;

        public CameraViewRenderer(Context context) : base(context)
        {
            _loggerService = Locator.Instance.Resolve<ILoggerService>();
            _loggerService.TraceAndDebug("+++++++(Renderer) Creator CameraViewRenderer");
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Controls.CameraView> e)
        {
            _loggerService.TraceAndDebug("+++++++(Renderer) OnElementChanged CameraViewRenderer");
            base.OnElementChanged(e);
            if (Control == null)
            {
                // With the feature off, no native control is created and the method returns before
                // any wiring.
                if (e.NewElement != null && !e.NewElement.FeatureCameraViewEnabled)
                {
                    return;
                }

                _loggerService.TraceAndDebug("+++++++(Renderer) Iniciando la creacion del control CameraView Native");
                _cameraViewAndroid = new CameraView(Context);
                SetNativeControl(_cameraViewAndroid);
                _loggerService.TraceAndDebug("+++++++(Renderer) Se termino de crear el control CameraView Native");
            }

            // _cameraViewForms still holds the previous element here, so its hooks are removed
            // before the field is overwritten below.
            if (e.OldElement != null)
            {
                _loggerService.TraceAndDebug("+++++++(Renderer) Desuscribir Eventos en native");

                _cameraViewAndroid.OnOpenedCamera = null;
                _cameraViewAndroid.OnErrorCamera = null;

                _cameraViewAndroid.OnFinishCapturePhoto = null;
                _cameraViewAndroid.OnErrorCapturePhoto = null;
                _cameraViewAndroid.OnErrorPreviewCamera = null;

                _cameraViewForms.FireCapturePhotoNative -= TakePicture;

                _cameraViewForms.PutCameraOn = null;
                _cameraViewForms.PutCameraOff = null;
            }

            if (e.NewElement != null)
            {
                _cameraViewForms = e.NewElement;
                _loggerService.TraceAndDebug("+++++++(Renderer) Suscribir Eventos a native");

                _cameraViewAndroid.OnOpenedCamera = _cameraViewForms.OnOpenedCameraNative;
                _cameraViewAndroid.OnErrorCamera = _cameraViewForms.OnErrorCameraNative;

                _cameraViewAndroid.OnFinishCapturePhoto = _cameraViewForms.OnFinishCapturePhotoNative;
                _cameraViewAndroid.OnErrorCapturePhoto = _cameraViewForms.OnErrorCapturePhotoNative;
                _cameraViewAndroid.OnErrorPreviewCamera = _cameraViewForms.OnErrorPreviewCameraNative;

                _cameraViewAndroid.TimeDataTakingPhoto = _cameraViewForms.TimeDataTakingPhoto;

                _cameraViewForms.PutCameraOn = OpenCamera;
                _cameraViewForms.PutCameraOff = CloseCamera;

                _cameraViewForms.FireCapturePhotoNative += TakePicture;
            }
        }

        /// <summary>
        /// Records the trigger time under a fixed key in the element's timing dictionary, then
        /// hands the capture to the native view's focus lock.
        /// </summary>
        private void TakePicture(object sender, EventArgs e)
        {
            _loggerService.TraceAndDebug($"+++++++(Renderer) TakePhoto Native {DateTime.Now.ToString("HH:mm:ss.fff")}");
            _cameraViewForms.TimeDataTakingPhoto["(Renderer) TakePhoto Native"] = DateTime.Now.ToString("HH:mm:ss.fff");
            _cameraViewAndroid.LockFocus();
        }

        private void OpenCamera()
        {
            // Ignores open requests while the native view is in its picture-taken state.
            if (_cameraViewAndroid.State == CameraView.STATE_PICTURE_TAKEN)
            {
                return;
            }
            _loggerService.TraceAndDebug($"+++++++(Renderer) OpenCamera Native");
            _cameraViewAndroid.StartCamera(true);
        }

        private void CloseCamera()
        {
            _loggerService.TraceAndDebug($"+++++++(Renderer) CloseCamera Native");
            try
            {
                _cameraViewAndroid.StopCamera();
            }
            catch (Exception ex)
            {
                // Failures are reported in the background rather than rethrown, so Dispose and the
                // element's close request carry on.
                Task.Run(async () => await _loggerService.SendReport(ex, "FinishRideTakePhoto", "CameraViewRenderer.CloseCamera"));
            }
        }

        protected override void Dispose(bool disposing)
        {
            _loggerService.TraceAndDebug($"+++++++(Renderer) Dispose Native");
            // The camera is closed only when disposing and when the native view reports it open,
            // before the base class releases the view.
            if (disposing && _cameraViewAndroid != null && _cameraViewAndroid.OpenCamera == true)
            {
                CloseCamera();
            }
            base.Dispose(disposing);
        }
    }
}
