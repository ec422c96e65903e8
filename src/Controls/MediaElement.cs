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

}
