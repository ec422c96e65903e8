/*
 * Handles each image from an ImageReader by first moving the CameraView to STATE_PICTURE_TAKEN,
 * which stops the preview. It then copies the first plane's bytes into a new array and raises
 * Photo with them. Any failure is logged and reported through OnErrorInCapturePhoto instead of
 * being rethrown. The image is closed in every case so the reader can deliver further images.
 * LoggerService and CameraView must be assigned before the reader fires.
 */
using System;
using Android.Media;
using Zalraria.Droid.Renderers.CameraView;
using Zalraria.Services.Logger;
using Zalraria.Services.Models;

namespace Zalraria.Droid.Listeners
{
    public class ImageAvailableListener : Java.Lang.Object, ImageReader.IOnImageAvailableListener
    {
        public ILoggerService LoggerService;
        public CameraView CameraView;

        #region Events

        public event EventHandler<byte[]> Photo;

        #endregion
        public void OnImageAvailable(ImageReader reader)
        {
            LoggerService.TraceAndDebug($"<<<<<<<<<(Native) OnImageAvailable Listener {DateTime.Now.ToString("HH:mm:ss.fff")}");
            CameraView.TimeDataTakingPhoto.Add("(Native) OnImageAvailable Listener", DateTime.Now.ToString("HH:mm:ss.fff"));
            Image image = null;

            try
            {
                CameraView.StopPreview(CameraView.STATE_PICTURE_TAKEN);

                // Returns the newest pending image and drops older ones; it can be null when none
                // is pending, and the next line then throws into the catch block.
                image = reader.AcquireLatestImage();
                // Only the first plane is copied, which holds the whole encoded image for
                // single-plane formats such as JPEG.
                var buffer = image.GetPlanes()[0].Buffer;
                // Subscribers get their own array, so the bytes stay valid after the image is
                // closed in the finally block.
                var imageAsBytes = new byte[buffer.Capacity()];
                buffer.Get(imageAsBytes);

                LoggerService.TraceAndDebug($"<<<<<<<<<(Native) Enviando la imagen para procesarla {DateTime.Now.ToString("HH:mm:ss.fff")}");
                CameraView.TimeDataTakingPhoto.Add("(Native) Enviando la imagen para procesarla", DateTime.Now.ToString("HH:mm:ss.fff"));
                Photo?.Invoke(this, imageAsBytes);

            }
            catch (Exception e)
            {
                Console.WriteLine($"{e}");
                LoggerService.TraceAndDebug($"<<<<<<<<<(Native) Exception OnImageAvailable {DateTime.Now.ToString("HH:mm:ss.fff")}", new LoggerData
                {
                    Level = "error",
                    Type = "manual",
                    CustomData = new System.Collections.Generic.List<string>
                    {
                        $"message: {e.Message}",
                        $"stack trace: {e.StackTrace}"
                    }
                });
                CameraView.OnErrorInCapturePhoto();
            }
            finally
            {
                // The null check covers a failure before the image was acquired.
                image?.Close();
            }
        }
    }
}
