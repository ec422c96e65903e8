/*
 * Forwards a still capture's completed and failed callbacks to delegates set by the caller; a
 * delegate left null means that callback is ignored, and progress callbacks keep the base
 * behaviour.
 */
using System;
using Android.Hardware.Camera2;

namespace Zalraria.Droid.Listeners
{
    public class CaptureStillPictureListener : CameraCaptureSession.CaptureCallback
    {
        public Action<CameraCaptureSession> OnCaptureCompletedAction;
        public Action<CameraCaptureSession, CaptureRequest, CaptureFailure> OnCaptureFailedAction;
        public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
        {
            OnCaptureCompletedAction?.Invoke(session);
        }

        public override void OnCaptureFailed(CameraCaptureSession session, CaptureRequest request, CaptureFailure failure)
        {
            OnCaptureFailedAction?.Invoke(session, request, failure);
        }
    }
}
