/*
 * Hosts a SurfaceView that shows a legacy Android Camera preview, configures the camera for it and
 * captures photos turned to match the device orientation. SetActiveCamera opens the camera and
 * caches its preview sizes. OnMeasure picks a preview size from them. SurfaceChanged snapshots the
 * default parameters, sets the display orientation and applies size, rotation and focus through
 * SetCameraParameters. FireCapturePhoto remembers the orientation and then either autofocuses,
 * with OnAutoFocus taking the picture, or calls CapturePhoto directly; OnPictureTaken rotates the
 * JPEG and hands it to OnFinishCapturePhoto. The _supportedAutofocus flag is set during
 * configuration, cleared on reset, and decides which capture path runs.
 */
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Zalraria.ViewModels.Base;
using Java.IO;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Camera = Android.Hardware.Camera;
using Console = System.Console;
using Exception = System.Exception;
using Math = System.Math;

namespace Zalraria.Droid.Renderers.CameraView
{
    public sealed class CameraView2 : ViewGroup, ISurfaceHolderCallback, Camera.IPictureCallback, Camera.IShutterCallback, Camera.IAutoFocusCallback
    {
        private CameraOptions _activeCameraOption;
        private SurfaceView _surfaceView;
        private ISurfaceHolder _holder;
        /// <summary>
        /// Chosen in OnMeasure and used by SetCameraParameters for both the preview size and the
        /// picture size; it stays null until a measure pass runs after a camera has supplied its
        /// sizes.
        /// </summary>
        private Camera.Size _previewSize;
        private IList<Camera.Size> _supportedPreviewSizes;
        private IWindowManager _windowManager;
        private CameraOrientationListener _orientationListener;
        /// <summary>
        /// Angle from GetCorrectCameraOrientation; OnPictureTaken adds the remembered device
        /// orientation to it to get the photo's rotation.
        /// </summary>
        private int _displayPreviewOrientation;
        private int _layoutCameraOrientation;
        private int _orientationCamera;
        /// <summary>
        /// True once SetCameraParameters applies a focus mode; cleared by ResetCameraParameters or
        /// by a failed focus setup, and it decides whether a capture focuses first.
        /// </summary>
        private bool _supportedAutofocus;
        /// <summary>
        /// Lets SafeAutoFocus retry one failed autofocus before it falls back to resetting the
        /// camera.
        /// </summary>
        private bool _autoFocusRetry;
        /// <summary>
        /// Parameters read in SurfaceChanged before SetCameraParameters changes anything, so
        /// ResetCameraParameters can return the camera to them.
        /// </summary>
        private Camera.Parameters _defaultParameters;
        private Camera _camera;

        public delegate void OnCapturePhotoDelegate(byte[] imageBytes);

        public OnCapturePhotoDelegate OnFinishCapturePhoto;

        public CameraView2(Context context) : base(context)
        {
            _surfaceView = new SurfaceView(context);
            AddView(_surfaceView);

            _windowManager = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            _orientationListener = new CameraOrientationListener(context);
            IsPreviewing = false;
            _holder = _surfaceView.Holder;
            // Registering this view routes the surface lifecycle calls below to it, and those
            // calls are where the preview display is attached and configured.
            _holder.AddCallback(this);
            _holder.SetType(SurfaceType.PushBuffers);
        }

        public bool IsPreviewing { get; set; }

        public Camera ActiveCamera 
        { 
            get { return _camera; }
            // Caching the supported sizes and requesting layout lets OnMeasure pick a preview size
            // for the new camera; assigning null keeps the previous list.
            set
            {
                _camera = value;
                if (_camera != null)
                {
                    _supportedPreviewSizes = _camera.GetParameters().SupportedPreviewSizes;
                    RequestLayout();
                }
            }
        }

        /// <summary>
        /// The option's integer value is passed to Camera.Open as the camera id, so the option
        /// values must match device camera indices.
        /// </summary>
        public void SetActiveCamera(CameraOptions activeCameraOption)
        {
            _activeCameraOption = activeCameraOption;
            ActiveCamera = Camera.Open((int)_activeCameraOption);
        }

        /// <summary>
        /// Needs ActiveCamera to be set first; the orientation listener is enabled here so that a
        /// capture can remember the device orientation.
        /// </summary>
        public void StartPreview()
        {
            ActiveCamera.StartPreview();
            _orientationListener.Enable();
            IsPreviewing = true;
        }

        /// <summary>
        /// Guarded by IsPreviewing, so a second call does nothing, for example the one in
        /// OnPictureTaken after a manual stop.
        /// </summary>
        public void StopPreview()
        {
            if(IsPreviewing)
            {
                _orientationListener.Disable();
                ActiveCamera.StopPreview();
                IsPreviewing = false;
            }
        }

        /// <summary>
        /// The view takes whatever size the parent allows, and the preview size is then matched to
        /// that area; before a camera supplies sizes, only the measured size is set.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpecified, int heightMeasureSpecified)
        {
            var width = ResolveSize(SuggestedMinimumWidth, widthMeasureSpecified);
            var height = ResolveSize(SuggestedMinimumHeight, heightMeasureSpecified);
            SetMeasuredDimension(width, height);
            if (_supportedPreviewSizes != null)
            {
                _previewSize = GetOptimalPreviewSize(_supportedPreviewSizes, width, height);
            }
        }
        /// <summary>
        /// The surface is laid out over the whole view, not fitted to the chosen preview aspect
        /// ratio.
        /// </summary>
        protected override void OnLayout(bool changed, int leftPosition, int topPosition, int rightPosition, int bottomPosition)
        {
            var width = rightPosition - leftPosition;
            var height = bottomPosition - topPosition;
            var previewWidth = MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly);
            var previewHeight = MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly);
            _surfaceView.Measure(previewWidth, previewHeight);
            _surfaceView.Layout(0, 0, width, height);
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            try
            {
                if (ActiveCamera != null)
                {
                    ActiveCamera.SetPreviewDisplay(holder);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Stops the camera's preview when the surface goes away; IsPreviewing and the orientation
        /// listener are left as they were.
        /// </summary>
        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            if (ActiveCamera != null)
            {
                ActiveCamera.StopPreview();
            }
        }

        /// <summary>
        /// Maps display rotation to a preview angle: Rotation0 gives 90, Rotation90 gives 0,
        /// Rotation270 gives 180, and any other value, Rotation180 included, leaves 0. The result
        /// is also stored for OnPictureTaken.
        /// </summary>
        private int GetCorrectCameraOrientation()
        {
            int degrees = 0;
            switch (_windowManager.DefaultDisplay.Rotation)
            {
                case SurfaceOrientation.Rotation0: degrees = 90; break;
                case SurfaceOrientation.Rotation90: degrees = 0; break;
                case SurfaceOrientation.Rotation270: degrees = 180; break;
            }

            var result = degrees;

            _displayPreviewOrientation = result;
            _layoutCameraOrientation = result;
            return result;
        }

        /// <summary>
        /// Order matters here. The defaults are snapshotted before any change so
        /// ResetCameraParameters can restore them, and _orientationCamera is computed before
        /// SetCameraParameters because its rotation step reads it. Java errors are logged and
        /// reported, not rethrown.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height)
        {
            if (ActiveCamera == null)
            {
                return;
            }

            try
            {
                _defaultParameters = ActiveCamera.GetParameters();
                RequestLayout();

                ActiveCamera.EnableShutterSound(true);
                _orientationCamera = GetCorrectCameraOrientation();
                ActiveCamera.SetDisplayOrientation(_orientationCamera);
                SetCameraParameters(true);
            }
            catch (Java.Lang.Exception error)
            {
                //Log Error
                Console.WriteLine(error);
                Locator.Instance.Resolve<Zalraria.Services.Logger.ILoggerService>().SendReport(error, "CameraView.SurfaceChanged");
            }
        }

        /// <summary>
        /// Each step sets parameters and stops at the first failure, so later settings such as
        /// rotation or focus are skipped, except a failed picture size, which is dropped while the
        /// remaining steps still run. The picture size reuses the preview size, so the photo
        /// resolution matches the preview.
        /// </summary>
        private void SetCameraParameters(bool SetAutofocus)
        {
            // One parameters object carries all the steps, so each SetParameters call resends
            // every earlier setting along with the new one.
            var parameters = ActiveCamera.GetParameters();
            #region SetPreviewSize
            try
            {
                parameters.SetPreviewSize(_previewSize.Width, _previewSize.Height);
                ActiveCamera.SetParameters(parameters);
            }
            catch (Java.Lang.RuntimeException error)
            {
                //Log Error
                Locator.Instance.Resolve<Zalraria.Services.Logger.ILoggerService>().SendReport(error, "CameraView.SetCameraParameters.SetPreviewSize");
                return;
            }
            #endregion
            #region SetPictureSize
            try
            {
                parameters.SetPictureSize(_previewSize.Width, _previewSize.Height);
                ActiveCamera.SetParameters(parameters);
            }
            catch (Java.Lang.RuntimeException error)
            {
                //Log Error
                Locator.Instance.Resolve<Zalraria.Services.Logger.ILoggerService>().SendReport(error, "CameraView.SetCameraParameters.SetPictureSize");
                // Refetching from the camera drops the rejected picture size, so the later
                // rotation and focus steps do not resend it.
                parameters = ActiveCamera.GetParameters();
            }
            #endregion
            #region SetRotation
            try
            {
                parameters.SetRotation(_orientationCamera);
                ActiveCamera.SetParameters(parameters);
            }
            catch (Java.Lang.RuntimeException error)
            {
                //Log Error
                Locator.Instance.Resolve<Zalraria.Services.Logger.ILoggerService>().SendReport(error, "CameraView.SetCameraParameters.SetRotation");
                return;
            }
            #endregion
            #region SetAutofocus
            if(SetAutofocus)
            {
                try
                {
                    // Preference order is continuous video, then continuous picture, then auto,
                    // and the first supported mode wins. With none supported, the focus mode stays
                    // as it was and no SetParameters call is made.
                    if (parameters.SupportedFocusModes.Contains(Camera.Parameters.FocusModeContinuousVideo))
                    {
                        _supportedAutofocus = true;
                        parameters.FocusMode = Camera.Parameters.FocusModeContinuousVideo;
                    }
                    else if (parameters.SupportedFocusModes.Contains(Camera.Parameters.FocusModeContinuousPicture))
                    {
                        parameters.FocusMode = Camera.Parameters.FocusModeContinuousPicture;
                        _supportedAutofocus = true;
                    }
                    else if (parameters.SupportedFocusModes.Contains(Camera.Parameters.FocusModeAuto))
                    {
                        parameters.FocusMode = Camera.Parameters.FocusModeAuto;
                        _supportedAutofocus = true;
                    }
                    else
                    {
                        _supportedAutofocus = false;
                    }

                    if (_supportedAutofocus)
                    {
                        ActiveCamera.SetParameters(parameters);
                    }
                }
                catch (Java.Lang.RuntimeException error)
                {
                    _supportedAutofocus = false;
                    //Log Error
                    Locator.Instance.Resolve<Zalraria.Services.Logger.ILoggerService>().SendReport(error, "CameraView.SetCameraParameters.FocusMode");
                }
            }
            #endregion
        }

        /// <summary>
        /// Restores the snapshot from SurfaceChanged and clears the autofocus flag, so the next
        /// capture skips focusing unless SetCameraParameters runs with autofocus again.
        /// </summary>
        private void ResetCameraParameters()
        {
            try
            {
                _supportedAutofocus = false;
                ActiveCamera.SetParameters(_defaultParameters);
            }
            catch (Java.Lang.RuntimeException error)
            {
                throw error;
            }
        }

        /// <summary>
        /// The first pass keeps sizes whose width/height ratio is within 0.1 of the view's and
        /// picks the one whose height is nearest the view height; if none fit, the second pass
        /// ignores ratio. Example: a 1080x1920 view has ratio 0.5625, so a 1920x1080 size (1.78) is
        /// skipped in pass one; with no match, pass two takes the size whose height is nearest
        /// 1920. Ties keep the earlier entry because the comparison is strict.
        /// </summary>
        private Camera.Size GetOptimalPreviewSize(IList<Camera.Size> sizes, int width, int height)
        {
            double ASPECT_TOLERANCE = 0.1;
            double targetRatio = (double)width / height;

            if (sizes == null)
            {
                return null;
            }
            Camera.Size optimalSize = null;
            double minDiff = double.MaxValue;
            int targetHeight = height;

            foreach (Camera.Size size in sizes)
            {
                double ratio = (double)size.Width / size.Height;
                if (Java.Lang.Math.Abs(ratio - targetRatio) > ASPECT_TOLERANCE)
                    continue;
                if (Java.Lang.Math.Abs(size.Height - targetHeight) < minDiff)
                {
                    optimalSize = size;
                    minDiff = Java.Lang.Math.Abs(size.Height - targetHeight);
                }
            }

            if (optimalSize == null)
            {
                minDiff = double.MaxValue;
                foreach (Camera.Size size in sizes)
                {
                    if (Java.Lang.Math.Abs(size.Height - targetHeight) < minDiff)
                    {
                        optimalSize = size;
                        minDiff = Java.Lang.Math.Abs(size.Height - targetHeight);
                    }
                }
            }
            return optimalSize;
        }

        public void OnShutter()
        {
            System.Console.WriteLine("Click!");
        }

        /// <summary>
        /// Stops the preview, then rotates the JPEG by the display angle plus the remembered device
        /// orientation, modulo 360. Example: 90 plus 270 is 360, which gives 0, so the camera's
        /// bytes pass through untouched. A non-zero angle decodes, rotates and re-encodes the image
        /// at quality 100; if memory runs out, the unrotated bytes are used.
        /// </summary>
        public void OnPictureTaken(byte[] data, Camera camera)
        {
            StopPreview();

            var degrees = (_displayPreviewOrientation + _orientationListener.GetRememberOrientation()) % 360;

            if (degrees != 0)
            {
                var options = new BitmapFactory.Options()
                {
                    InSampleSize = Locator.Instance.Resolve<Services.ImageCompressor.IImageCompressor>().GetScaleFactor(data)
                };

                var image = BitmapFactory.DecodeByteArray(data, 0, data.Length, options);
                Matrix matrix = new Matrix();
                matrix.PostRotate(degrees);
                try
                {
                    var rotatedImage = Bitmap.CreateBitmap(image, 0, 0, image.Width, image.Height, matrix, false);

                    using (MemoryStream stream = new MemoryStream())
                    {
                        rotatedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                        rotatedImage.Recycle();
                        imageBytes = stream.ToArray();
                    }
                }
                catch (Java.Lang.OutOfMemoryError ex)
                {
                    imageBytes = data;
                }
            }
            else
            {
                imageBytes = data;
            }

            // Receives either the re-encoded rotated JPEG or the camera's original bytes.
            OnFinishCapturePhoto?.Invoke(imageBytes);
        }
        private bool _successAutoFocus;
        private byte[] imageBytes;

        /// <summary>
        /// The capture is triggered here once focusing completes, whether or not it succeeded.
        /// </summary>
        public void OnAutoFocus(bool success, Camera camera)
        {
            // Focus results that arrive after autofocus support was cleared trigger no capture.
            if (!_supportedAutofocus)
            {
                return;
            }

            if(success)
            {
                _successAutoFocus = true;
            }
            CapturePhoto();
        }

        /// <summary>
        /// The shutter and JPEG callbacks both point back to this view, with the raw and postview
        /// callbacks left null. On failure the default parameters are restored and the picture is
        /// tried once more; a second failure is rethrown to the caller.
        /// </summary>
        public void CapturePhoto()
        {
            try
            {
                ActiveCamera.TakePicture(this, null, null, this);
            }
            catch (Java.Lang.RuntimeException error)
            {
                ResetCameraParameters();
                try
                {
                    ActiveCamera.TakePicture(this, null, null, this);
                }
                catch (Java.Lang.RuntimeException error2)
                {
                    throw error2;
                }
            }
        }

        /// <summary>
        /// The orientation is remembered at trigger time. The second autofocus check is separate
        /// rather than an else because SafeAutoFocus can clear the flag after two failures, and in
        /// that case the photo is taken directly here.
        /// </summary>
        public void FireCapturePhoto(object sender, EventArgs e)
        {
            _successAutoFocus = false;
            _orientationListener.RememberOrientation();
            
            if (_supportedAutofocus)
            {
                _autoFocusRetry = false;
                SafeAutoFocus();
            }

            if (!_supportedAutofocus) { CapturePhoto(); }
        }

        /// <summary>
        /// A first failure sets the retry flag and tries again through ScheduleAutoFocus. A second
        /// failure restores the defaults and reapplies size and rotation without focus, which
        /// leaves _supportedAutofocus false so FireCapturePhoto captures directly.
        /// </summary>
        public void SafeAutoFocus()
        {
            try
            {
                ActiveCamera.AutoFocus(this);
            }
            catch (Java.Lang.RuntimeException error)
            {
                if (!_autoFocusRetry)
                {
                    _autoFocusRetry = true;
                    ScheduleAutoFocus();
                }
                else
                {
                    ResetCameraParameters();
                    SetCameraParameters(false);
                }
            }
        }

        private void ScheduleAutoFocus()
        {
            Task.Delay(1000);
            SafeAutoFocus();
        }
    }
}
