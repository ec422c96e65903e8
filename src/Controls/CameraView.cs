/*
 * A camera control that relays requests and results between page code and an outside layer that
 * handles the camera. TakePhoto raises FireCapturePhotoNative for subscribers, and that layer
 * reports back through the *Native methods, which forward to the matching delegate fields.
 * OnFinishCapturePhotoNative compresses the captured bytes with the IImageCompressor resolved at
 * construction, writes timing entries into TimeDataTakingPhoto, and hands FileName and ImageBytes
 * to OnFinishCapturePhoto. FileName is reset to null at the start of every capture.
 */
using Zalraria.Services.ImageCompressor;
using Zalraria.Services.Logger;
using Zalraria.ViewModels.Base;
using Plugin.Settings.Abstractions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xamarin.Forms;

namespace Zalraria.Controls
{
    public class CameraView : View
    {
        private readonly IImageCompressor _imageCompressor;
        private readonly ILoggerService _loggerService;

        /// <summary>
        /// Both services come from Locator when the control is built, so they must be registered
        /// before any CameraView is created.
        /// </summary>
        public CameraView()
        {
            _imageCompressor = Locator.Instance.Resolve<IImageCompressor>();
            _loggerService = Locator.Instance.Resolve<ILoggerService>();
        }

        /// <summary>
        /// Callback signatures; each one types a public field below that is invoked only when a
        /// handler is assigned.
        /// </summary>
        public delegate void OnErrorCameraDelegate(bool IsOpeningCamera);

        public delegate void OnErrorCapturePhotoDelegate(bool IsIOS = false);

        public delegate void OnErrorPreviewCameraDelegate();

        public delegate void OnFinishCapturePhotoDelegate(string fileName, byte[] imageBytes);

        public delegate void OnOpenedCameraDelegate();

        public delegate void PutCameraOffDelegate();

        public delegate void PutCameraOnDelegate();

        /// <summary>
        /// Must be set before a non-null capture arrives, and each capture adds the same two keys.
        /// If it is null or already holds those keys, Add throws inside the try block, and the
        /// photo is reported with null bytes.
        /// </summary>
        public IDictionary TimeDataTakingPhoto { get; set; }
        /// <summary>
        /// Selects which camera the control uses; it defaults to CameraOptions.Rear.
        /// </summary>
        public static readonly BindableProperty CameraProperty =
          BindableProperty.Create(
              "Camera",
              typeof(CameraOptions),
              typeof(CameraView),
              CameraOptions.Rear);

        /// <summary>
        /// These are plain delegate fields, not events, so assigning one replaces any earlier
        /// handler instead of adding to it.
        /// </summary>
        public CameraView.OnFinishCapturePhotoDelegate OnFinishCapturePhoto;
        public CameraView.OnOpenedCameraDelegate OnOpenedCamera;
        public CameraView.OnErrorCameraDelegate OnErrorCamera;
        public CameraView.OnErrorCapturePhotoDelegate OnErrorCapturePhoto;
        public CameraView.OnErrorPreviewCameraDelegate OnErrorPreviewCamera;

        /// <summary>
        /// Requests that go the other way, toward whoever assigned them; CameraOn and CameraOff
        /// invoke them.
        /// </summary>
        public CameraView.PutCameraOnDelegate PutCameraOn;
        public CameraView.PutCameraOffDelegate PutCameraOff;

        public CameraOptions Camera
        {
            get
            {
                return (CameraOptions)this.GetValue(CameraView.CameraProperty);
            }
            set
            {
                this.SetValue(CameraView.CameraProperty, value);
            }
        }

        /// <summary>
        /// Set only by OnFinishCapturePhotoNative for non-null input, so a null capture leaves the
        /// previous value in place.
        /// </summary>
        public byte[] ImageBytes { get; set; }

        public string FileName { get; set; }

        public bool HappenedErrorOpeningCamera { get; set; }
        public bool FeatureCameraViewEnabled { get; set; }

        public event EventHandler FireCapturePhotoNative;

        /// <summary>
        /// Only raises the event; the result arrives later through OnFinishCapturePhotoNative or
        /// OnErrorCapturePhotoNative. With no subscriber, nothing happens and no callback follows.
        /// </summary>
        public void TakePhoto()
        {
            var handler = FireCapturePhotoNative;
            handler?.Invoke(this, EventArgs.Empty);
        }

        public void OnFinishCapturePhotoNative(byte[] imageBytes)
        {
            // Cleared so that a file name from an earlier capture never travels with this result.
            FileName = null;
            if (imageBytes == null)
            {
                // A null capture is reported at once as (null, null), with no compression and no
                // timing entries.
                OnFinishCapturePhoto?.Invoke(null, null);
                return;
            }
            _loggerService.TraceAndDebug($"------ Tamaño de imagen en bytes: {(long)imageBytes.Length}");
            // Any exception in this block is caught, logged with its message and stack trace, and
            // turned into null ImageBytes, so the callback below still runs.
            try
            {
                TimeDataTakingPhoto.Add("(Renderer) Reduciendo Imagen", DateTime.Now.ToString("HH:mm:ss.fff"));
                ImageBytes = _imageCompressor.CompressImage(imageBytes, true);
                TimeDataTakingPhoto.Add("(Renderer) Reduciendo Imagen Terminado", DateTime.Now.ToString("HH:mm:ss.fff"));
                _loggerService.TraceAndDebug($"++++++ Tamaño despues de reducir imagen en bytes: {(long)ImageBytes.Length}");
            }
            catch (Exception exception)
            {
                ImageBytes = null;
                _loggerService.TraceAndDebug("****** Exception al comprimir imagen",
                    new LoggerData
                    {
                        Level = "error",
                        Type = "manual",
                        CustomData = new List<string>
                        {
                            $"message: {exception.Message}",
                            $"stack trace: {exception.StackTrace}",
                        }
                    });
            }

            // Reached for every non-null input, whether compression worked or failed; FileName is
            // still null here because this method saves nothing.
            OnFinishCapturePhoto?.Invoke(FileName, ImageBytes);
        }

        /// <summary>
        /// These forwarders let the outside layer reach the delegate fields, and each does nothing
        /// when its field is unassigned.
        /// </summary>
        public void OnOpenedCameraNative()
        {
            OnOpenedCamera?.Invoke();
        }

        public void OnErrorCameraNative(bool IsOpeningCamera)
        {
            OnErrorCamera?.Invoke(IsOpeningCamera);
        }

        public void OnErrorCapturePhotoNative(bool IsIOS = false)
        {
            OnErrorCapturePhoto?.Invoke(IsIOS);
        }

        public void OnErrorPreviewCameraNative()
        {
            OnErrorPreviewCamera?.Invoke();
        }

        /// <summary>
        /// Writes ImageBytes to a timestamped .jpg under ApplicationData/EndRideImage and stores
        /// the path in FileName. It does nothing when ImageBytes is null. A save at 14:03:07.045
        /// gets a name ending in _140307045.jpg, so two saves within the same millisecond share a
        /// name, and the second overwrites the first.
        /// </summary>
        private void SaveImageToFile()
        {
            if (ImageBytes != null)
            {
                string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EndRideImage");
                FileName = Path.Combine(folderPath, $"{DateTime.Now.ToString("yyyyMMdd_HHmmssfff")}.jpg");
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                _loggerService.TraceAndDebug($"------ ArchivoGuardado: {FileName}");

                File.WriteAllBytes(FileName, ImageBytes);
            }
        }
        /// <summary>
        /// With no delegate assigned, the request is dropped.
        /// </summary>
        public void CameraOn()
        {
            PutCameraOn?.Invoke();
        }
        public void CameraOff()
        {
            PutCameraOff?.Invoke();
        }
    }
}
