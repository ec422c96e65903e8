/*
 * Describes a Lottie animation whose drawing is left to a platform renderer. The shared code holds
 * only the file name, the playback flags and IsPlaying. Play, Pause, AutoPlay and a newly set
 * Animation switch IsPlaying, and the renderer reports the end through OnFinishNative. IsPlaying
 * has a private setter, so callers change it only through these members.
 */
using System;
using Xamarin.Forms;

namespace Zalraria.Controls
{
    /// <summary>
    /// Plays a Lottie animation file (Animation, e.g. "escena1.json"). The platform renderer draws
    /// it while IsPlaying is true and calls OnFinishNative when it reaches the end.
    /// </summary>
    public class AnimationView : View
    {
        /// <summary>
        /// A new file starts playback only when AutoPlay is already true; with AutoPlay false, or
        /// with the file cleared to null, IsPlaying becomes false.
        /// </summary>
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView),
            propertyChanged: (b, o, n) => ((AnimationView)b).IsPlaying = n != null && ((AnimationView)b).AutoPlay);
        /// <summary>
        /// Turning AutoPlay on starts playback only if a file is already set, and turning it off
        /// does not pause. Together with the Animation callback, this lets AutoPlay be set before
        /// or after Animation.
        /// </summary>
        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), false,
            propertyChanged: (b, o, n) => { if ((bool)n && ((AnimationView)b).Animation != null) ((AnimationView)b).Play(); });
        public static readonly BindableProperty IsPlayingProperty = BindableProperty.Create(nameof(IsPlaying), typeof(bool), typeof(AnimationView), false);
        public static readonly BindableProperty HardwareAccelerationProperty = BindableProperty.Create(nameof(HardwareAcceleration), typeof(bool), typeof(AnimationView), false);
        public static readonly BindableProperty EnableMergePathsProperty = BindableProperty.Create(nameof(EnableMergePaths), typeof(bool), typeof(AnimationView), true);

        public event EventHandler OnFinish;

        public string Animation
        {
            get { return (string)GetValue(AnimationProperty); }
            set { SetValue(AnimationProperty, value); }
        }

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        public bool IsPlaying
        {
            get { return (bool)GetValue(IsPlayingProperty); }
            private set { SetValue(IsPlayingProperty, value); }
        }

        public bool HardwareAcceleration
        {
            get { return (bool)GetValue(HardwareAccelerationProperty); }
            set { SetValue(HardwareAccelerationProperty, value); }
        }

        public bool EnableMergePaths
        {
            get { return (bool)GetValue(EnableMergePathsProperty); }
            set { SetValue(EnableMergePathsProperty, value); }
        }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Pause()
        {
            IsPlaying = false;
        }

        /// <summary>
        /// Called by the platform when the animation reaches its end.
        /// </summary>
        public void OnFinishNative()
        {
            // IsPlaying is cleared before OnFinish fires, so a handler that calls Play leaves it
            // true.
            IsPlaying = false;
            OnFinish?.Invoke(this, EventArgs.Empty);
        }
    }
}
