using Xamarin.Forms;

namespace Zalraria.Controls
{
    /// <summary>
    /// Muted video behind a page (Source is a file in the app package, e.g. "Videos/Login.mp4").
    /// The platform renderer plays it while IsPlaying is true.
    /// </summary>
    public class BackgroundVideoView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(BackgroundVideoView));
        public static readonly BindableProperty LoopProperty = BindableProperty.Create(nameof(Loop), typeof(bool), typeof(BackgroundVideoView), true);
        public static readonly BindableProperty IsPlayingProperty = BindableProperty.Create(nameof(IsPlaying), typeof(bool), typeof(BackgroundVideoView), true);

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool Loop
        {
            get { return (bool)GetValue(LoopProperty); }
            set { SetValue(LoopProperty, value); }
        }

        public bool IsPlaying
        {
            get { return (bool)GetValue(IsPlayingProperty); }
            private set { SetValue(IsPlayingProperty, value); }
        }

        public void ResumeVideo()
        {
            IsPlaying = true;
        }

        public void PauseVideo()
        {
            IsPlaying = false;
        }
    }
}
