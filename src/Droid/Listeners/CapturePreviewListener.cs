/*
 * Drives the still-capture state machine held in the owner's State field from preview capture
 * results. Completed and partial results both go through Process, which reads the autofocus and
 * auto-exposure states. Process then either advances State, asks the owner to run its precapture
 * sequence, or sets STATE_PICTURE_TAKEN and calls TakePicture. Process has no case for
 * STATE_PICTURE_TAKEN, so setting that state before TakePicture makes any later result a no-op and
 * prevents a second capture. A failed preview capture is logged and reported to the owner.
 */
using System;
using Android.Hardware.Camera2;
using Zalraria.Droid.Renderers.CameraView;
using Zalraria.Services.Logger;
using Zalraria.Services.Models;

namespace Zalraria.Droid.Listeners
{
    public class CapturePreviewListener : CameraCaptureSession.CaptureCallback
    {
        private readonly CameraView owner;
        private ILoggerService _loggerService;

        public CapturePreviewListener(CameraView owner, ILoggerService loggerService)
        {
            this._loggerService = loggerService;
            // The owner is required; the logger is stored without a check.
            this.owner = owner ?? throw new ArgumentNullException("owner");
        }

        public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
        {
            Process(result);
        }

        public override void OnCaptureFailed(CameraCaptureSession session, CaptureRequest request, CaptureFailure failure)
        {
            // Frame number and sequence id are combined into one string for the log message.
            var framenumberSecuenceId = $"FrameNumber=>{failure.FrameNumber}, SecuenceId=>{failure.SequenceId.ToString()}";
            _loggerService.TraceAndDebug($"<<<<<<<<<(Native) OnCaptureFailed en PREVIEW, State: {owner.State}, failure: {failure.Reason.ToString()}, wasImageCapture: {failure.WasImageCaptured()} --> {framenumberSecuenceId}", new LoggerData
            {
                Level = "info",
                Type = "manual",
                CustomData = new System.Collections.Generic.List<string>
                {
                    $"State: {owner.State}",
                    $"failure: {failure.Reason.ToString()}",
                    $"wasImageCapture: {failure.WasImageCaptured()}"
                }
            });
            // Only the owner is notified; State is not changed here.
            owner.OnErrorInPreview();
        }

        public override void OnCaptureProgressed(CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult)
        {
            Process(partialResult);
        }

        void Process(CaptureResult result)
        {
            switch (owner.State)
            {
                case CameraView.STATE_WAITING_LOCK:
                    {
                        _loggerService.TraceAndDebug($"<<<<<<<<<(Native) STATE_WAITING_LOCK {DateTime.Now.ToString("HH:mm:ss.fff")}");

                        // The boxed value is null when this result does not carry the autofocus
                        // state.
                        var afState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAfState);
                        _loggerService.TraceAndDebug($"<<<<<<<<<(Native) afState->{afState?.IntValue().ToString()}");
                        // No autofocus state, or autofocus inactive, is treated as focus being
                        // settled, so the picture is taken at once.
                        if (afState == null || afState.IntValue() == (int)ControlAFState.Inactive)
                        {
                            _loggerService.TraceAndDebug($"<<<<<<<<<(Native) afState == null");
                            owner.State = CameraView.STATE_PICTURE_TAKEN;
                            _loggerService.TraceAndDebug($"<<<<<<<<<(Native) procesar foto {DateTime.Now.ToString("HH:mm:ss.fff")}");
                            owner.TimeDataTakingPhoto.Add("(Native) procesar foto STATE_WAITING_LOCK", DateTime.Now.ToString("HH:mm:ss.fff"));
                            owner.TakePicture();
                        }
                        else if (
                                ((int)ControlAFState.FocusedLocked == afState.IntValue()) ||
                                 (int)ControlAFState.NotFocusedLocked == afState.IntValue() ||
                                 (int)ControlAFState.PassiveFocused==afState.IntValue() ||
                                 (int)ControlAFState.PassiveUnfocused==afState.IntValue())
                        {
                            // Reached for the two locked states and the two passive-finished
                            // states; any other autofocus state, such as an active scan, leaves
                            // State unchanged so the next result is checked again.
                            _loggerService.TraceAndDebug($"<<<<<<<<<(Native) Lens Locked {DateTime.Now.ToString("HH:mm:ss.fff")}");
                            var aeState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);
                            _loggerService.TraceAndDebug($"<<<<<<<<<(Native) aeState->{aeState?.IntValue().ToString()}");
                            // Exposure counts as ready when it has converged or is not reported;
                            // otherwise metering is started through the owner before capturing.
                            if (aeState == null || aeState.IntValue() == (int)ControlAEState.Converged)
                            {
                                _loggerService.TraceAndDebug($"<<<<<<<<<(Native) aeState == Converged");
                                owner.State = CameraView.STATE_PICTURE_TAKEN;
                                _loggerService.TraceAndDebug($"<<<<<<<<<(Native) procesar foto {DateTime.Now.ToString("HH:mm:ss.fff")}");
                                owner.TimeDataTakingPhoto.Add("(Native) procesar foto Lens_Locked", DateTime.Now.ToString("HH:mm:ss.fff"));
                                owner.TakePicture();
                            }
                            else
                            {
                                owner.RunPrecaptureSequence();
                            }
                        }
                        break;
                    }
                case CameraView.STATE_WAITING_PRECAPTURE:
                    {
                        _loggerService.TraceAndDebug($"<<<<<<<<<(Native) STATE_WAITING_PRECAPTURE {DateTime.Now.ToString("HH:mm:ss.fff")}");
                        var aeState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);
                        _loggerService.TraceAndDebug($"<<<<<<<<<(Native) aeState->{aeState?.IntValue().ToString()}");
                        // Waits until auto-exposure reports Precapture or FlashRequired, or
                        // reports nothing, before moving on; any other value keeps this state for
                        // the next result.
                        if (aeState == null || aeState.IntValue() == (int)ControlAEState.Precapture || aeState.IntValue() == (int)ControlAEState.FlashRequired)
                        {
                            owner.State = CameraView.STATE_WAITING_NON_PRECAPTURE;
                            _loggerService.TraceAndDebug($"<<<<<<<<<(Native) estableciendo a STATE_WAITING_NON_PRECAPTURE {DateTime.Now.ToString("HH:mm:ss.fff")}");
                        }
                        break;
                    }
                case CameraView.STATE_WAITING_NON_PRECAPTURE:
                    {
                        _loggerService.TraceAndDebug($"<<<<<<<<<(Native) STATE_WAITING_NON_PRECAPTURE {DateTime.Now.ToString("HH:mm:ss.fff")}");
                        var aeState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);
                        _loggerService.TraceAndDebug($"<<<<<<<<<(Native) aeState->{aeState?.IntValue().ToString()}");
                        // Captures as soon as auto-exposure is no longer in Precapture. For
                        // example, the sequence Precapture then Converged takes the picture on the
                        // Converged result.
                        if (aeState == null || aeState.IntValue() != (int)ControlAEState.Precapture)
                        {
                            owner.State = CameraView.STATE_PICTURE_TAKEN;
                            _loggerService.TraceAndDebug($"<<<<<<<<<(Native) procesar foto {DateTime.Now.ToString("HH:mm:ss.fff")}");
                            owner.TimeDataTakingPhoto.Add("(Native) procesar foto STATE_WAITING_NON_PRECAPTURE", DateTime.Now.ToString("HH:mm:ss.fff"));
                            owner.TakePicture();
                        }
                        break;
                    }
            }
        }
    }
}
