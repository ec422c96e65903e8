using System;
using Xamarin.Forms;

namespace Zalraria.Controls {
    /// <summary>
    /// Playback states a media renderer can report.
    /// </summary>
    public enum MediaElementState {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped
    }

    /// <summary>
    /// How video is scaled to fit its view.
    /// </summary>
    public enum Stretch {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    /// <summary>
    /// Values the platform renderer exposes to the shared media control.
    /// </summary>
    internal interface IMediaElementRenderer {
        double BufferingProgress { get; }
        TimeSpan NaturalDuration { get; }
        int NaturalVideoHeight { get; }
        int NaturalVideoWidth { get; }
        TimeSpan Position { get; }
        void Seek(TimeSpan time);
    }

    /// <summary>
    /// Video player view. The platform renderer plays Source and calls OnMediaEnded when the end is
    /// reached; CurrentState follows what the view was asked to do.
    /// </summary>
    public class MediaElement : View {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(Uri), typeof(MediaElement),
            propertyChanged: (b, o, n) => ((MediaElement)b).CurrentState = n == null ? MediaElementState.Closed
                : ((MediaElement)b).AutoPlay ? MediaElementState.Playing : MediaElementState.Stopped);
        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(MediaElement), true);
        public static readonly BindableProperty IsLoopingProperty = BindableProperty.Create(nameof(IsLooping), typeof(bool), typeof(MediaElement), false);
        public static readonly BindableProperty AreTransportControlsEnabledProperty = BindableProperty.Create(nameof(AreTransportControlsEnabled), typeof(bool), typeof(MediaElement), false);
        public static readonly BindableProperty CurrentStateProperty = BindableProperty.Create(nameof(CurrentState), typeof(MediaElementState), typeof(MediaElement), MediaElementState.Closed);

        public event EventHandler MediaEnded;

        /// <summary>
        /// XAML gives a string ("https://…" or a file path); bindings give a Uri.
        /// </summary>
        [TypeConverter(typeof(Xamarin.Forms.UriTypeConverter))]
        public Uri Source {
            get => (Uri)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool AutoPlay {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public bool IsLooping {
            get => (bool)GetValue(IsLoopingProperty);
            set => SetValue(IsLoopingProperty, value);
        }

        public bool AreTransportControlsEnabled {
            get => (bool)GetValue(AreTransportControlsEnabledProperty);
            set => SetValue(AreTransportControlsEnabledProperty, value);
        }

        public MediaElementState CurrentState {
            get => (MediaElementState)GetValue(CurrentStateProperty);
            set => SetValue(CurrentStateProperty, value);
        }

        public void Play() => CurrentState = MediaElementState.Playing;
        public void Pause() => CurrentState = MediaElementState.Paused;
        public void Stop() => CurrentState = MediaElementState.Stopped;

        /// <summary>
        /// Called by the platform at the end of the media. A looping element starts over and
        /// raises nothing; otherwise it stops and raises MediaEnded.
        /// </summary>
        public void OnMediaEnded() {
            if (IsLooping)
                return;
            CurrentState = MediaElementState.Stopped;
            MediaEnded?.Invoke(this, EventArgs.Empty);
        }
    }

}
