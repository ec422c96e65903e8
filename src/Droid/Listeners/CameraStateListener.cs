/*
 * Receives Camera2 device state callbacks and writes the outcome into the CameraView that the
 * public field points to. On open it releases the view's open/close lock, stores the device and
 * starts the preview. On disconnect or error it closes the device, releases the lock only while an
 * open is in progress, clears the device and the open flag, and reports the failure to the view.
 * CameraView and LoggerService must be assigned before the device calls back; a null CameraView
 * makes the handlers return early, but LoggerService is used without a check.
 */
using System;
using Android.Hardware.Camera2;
using Android.Runtime;
using Zalraria.Droid.Renderers.CameraView;
using Zalraria.Services.Logger;
using Zalraria.Services.Models;

namespace Zalraria.Droid.Listeners
{
    public class CameraStateListener : CameraDevice.StateCallback
    {
        public CameraView CameraView;
        public ILoggerService LoggerService;

        /// <summary>
        /// Optional action run after the device reports it has closed.
        /// </summary>
        public Action ExecuteActionOnClosed;

        public override void OnOpened(CameraDevice camera)
        {
            if (CameraView == null)
            {
                return;
            }

            try
            {
                // The lock is released first, so it is already free even if preview setup below
                // throws.
                CameraView.CameraOpenCloseLock.Release();

                LoggerService.TraceAndDebug($"<<<<<<<<<(Native) OnOpened CameraStateListener", null);

                CameraView.CameraDevice = camera;
                CameraView.SettingPreview();
            }
            catch (Exception e)
            {
                LoggerService.TraceAndDebug($"<<<<<<<<<(Native) Exception OnOpened", new LoggerData
                {
                    Level = "error",
                    Type = "manual",
                    CustomData = new System.Collections.Generic.List<string>
                    {
                        $"message: {e.Message}",
                        $"stackTrace: {e.StackTrace}"
                    }
                });
                // A failure while setting up the preview goes through the same path as a device
                // error, which closes the camera and resets the view.
                OnError(camera, CameraError.CameraService);
                return;
            }
        }

        public override void OnDisconnected(CameraDevice camera)
        {
            LoggerService.TraceAndDebug($"<<<<<<<<<(Native) OnDisconnected CameraStateListener", new LoggerData
            {
                Level = "error",
                Type = "manual"
            });

            // The device is closed before the null check, so it is released even when no view is
            // attached.
            camera.Close();

            if (CameraView == null)
            {
                return;
            }

            try
            {
                // The release is wrapped so that a failure here is only logged and the reset below
                // still runs.
                if (CameraView.IsOpeningCamera)
                {
                    CameraView.CameraOpenCloseLock.Release();
                }
            }
            catch (Exception e)
            {
                LoggerService.TraceAndDebug($"<<<<<<<<<(Native) Exception OnDisconnected", new LoggerData
                {
                    Level = "error",
                    Type = "manual",
                    CustomData = new System.Collections.Generic.List<string>
                    {
                        $"message: {e.Message}",
                        $"stracktrace: {e.StackTrace}"
                    }
                });
            }

            CameraView.CameraDevice = null;
            CameraView.OpenCamera = false;
            // IsOpeningCamera is read before the next line clears it, so the view learns whether
            // the failure happened while an open was pending.
            CameraView.OnErrorInCamera(CameraView.IsOpeningCamera);
            CameraView.IsOpeningCamera = false;
        }

        public override void OnClosed(CameraDevice camera)
        {
            LoggerService.TraceAndDebug($"<<<<<<<<<(Native) Camera Cerrada CameraStateListener", null);

            base.OnClosed(camera);
            // The action runs after the base handler.
            ExecuteActionOnClosed?.Invoke();
        }

        public override void OnError(CameraDevice camera, [GeneratedEnum] CameraError error)
        {
            LoggerService.TraceAndDebug($"<<<<<<<<<(Native) Ocurrio Error al abrir camara ({error.ToString()})", new LoggerData
            {
                Level = "error",
                Type = "manual",
                CustomData = new System.Collections.Generic.List<string>
                {
                    $"error: {error.ToString()}"
                }
            });

            // Closed before the null check, as in OnDisconnected, so the device is released even
            // without a view.
            camera.Close();

            if (CameraView == null)
            {
                return;
            }

            try
            {
                if (CameraView.IsOpeningCamera)
                {
                    CameraView.CameraOpenCloseLock.Release();
                }
            }
            catch (Exception e)
            {
                LoggerService.TraceAndDebug($"<<<<<<<<<(Native) Exception OnError", new LoggerData
                {
                    Level = "error",
                    Type = "manual",
                    CustomData = new System.Collections.Generic.List<string>
                    {
                        $"message: {e.Message}",
                        $"stackTrace: {e.StackTrace}"
                    }
                });
            }

            CameraView.CameraDevice = null;
            CameraView.OpenCamera = false;
            // As in OnDisconnected, the flag is passed before it is cleared.
            CameraView.OnErrorInCamera(CameraView.IsOpeningCamera);
            CameraView.IsOpeningCamera = false;
        }
    }
}
