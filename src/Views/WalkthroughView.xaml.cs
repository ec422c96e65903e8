/*
 * Runs a walkthrough page that steps through nine animation files, with one dot per scene in the
 * Indicators grid and the active dot coloured. Button presses, taps and left swipes go to
 * OnNextScene, and right swipes go to OnPrevScene. Those two methods share currentIndex and use
 * the NextSceneButton text to mark the last scene. SwipeContainer turns its gesture recognizers
 * into its own Swipe and Tap events.
 */
using System;
using Zalraria.Controls;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalkthroughView : ContentPage
    {
        /// <summary>
        /// The position in this array is the scene index used by currentIndex and by the indicator
        /// dots.
        /// </summary>
        private string[] scenes;
        private int currentIndex;

        private Color indicatorColor_Inactive = Color.FromHex("#F5F6F9");
        private Color indicatorColor_Active = Color.FromHex("#004A6D");


        public WalkthroughView()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);

            scenes = new string[]
            {
                "escena1.json",
                "escena2.json",
                "escena3.json",
                "escena4.json",
                "escena5.json",
                "escena6.json",
                "escena7.json",
                "escena8.json",
                "escena9.json"
            };

            //Create Indicators
            for (int i = 0; i < scenes.Length; i++)
                Indicators.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Dots are added in scene order, so Indicators.Children[i] is the dot for scenes[i].
            for (int i = 0; i < scenes.Length; i++)
                Indicators.Children.Add(new BoxView
                {
                    WidthRequest = 5,
                    HeightRequest = 5,
                    CornerRadius = 2.5,
                    BackgroundColor = indicatorColor_Inactive
                }, i, 0);
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // currentIndex keeps its value between appearances, so the page comes back on the
            // scene it last showed.
            BuildAnimationFromJSON(currentIndex);
            // Passing the same index twice leaves that dot active, because UpdateIndicators sets
            // the active colour last.
            UpdateIndicators(currentIndex, currentIndex);
            SceneView.AutoPlay = true;
        }


        //Buttons
        void Handle_Clicked(object sender, EventArgs e)
        {
            OnNextScene();
        }


        //SwipeContainer
        void Handle_Tapped(object sender, EventArgs e)
        {
            OnNextScene();
        }

        void Handle_Swiped(object sender, SwipedEventArgs e)
        {
            switch (e.Direction)
            {
                case SwipeDirection.Right:
                    OnPrevScene();
                    break;
                case SwipeDirection.Left:
                    OnNextScene();
                    break;
            }
        }

        //AnimationView
        void Handle_OnPause(object sender, EventArgs e)
        {
            if (SceneView.IsPlaying)
                PauseCurrentScene();
            else
                PlayCurrentScene();
        }

        /// <summary>
        /// Calling Play again when a scene finishes makes it loop until the user moves on.
        /// </summary>
        void Handle_OnFinish(object sender, EventArgs e)
        {
            PlayCurrentScene();
        }

        //Scene behaviour
        private void OnNextScene()
        {
            // The "Reiniciar" text is set only on the last scene, so this branch goes back to
            // scene 0 and turns the last dot off.
            if (NextSceneButton.Text.Equals("Reiniciar"))
            {
                BuildAnimationFromJSON(0);
                NextSceneButton.Text = "Siguiente";
                UpdateIndicators(scenes.Length - 1, 0);
                currentIndex = 0;
            }
            else if (currentIndex < (scenes.Length - 1))
            {
                BuildAnimationFromJSON(currentIndex + 1);
                UpdateIndicators(currentIndex, currentIndex + 1);
                currentIndex++;

                if (currentIndex == scenes.Length - 1)
                    NextSceneButton.Text = "Reiniciar";
            }

            // This runs even when the scene did not change, so a press still resumes a paused
            // animation.
            PlayCurrentScene();
        }

        private void OnPrevScene()
        {
            if (currentIndex > 0)
            {
                BuildAnimationFromJSON(currentIndex - 1);
                UpdateIndicators(currentIndex, currentIndex - 1);

                // This check must run before the decrement, because it tests whether the page is
                // leaving the last scene.
                if (currentIndex == scenes.Length - 1)
                    NextSceneButton.Text = "Siguiente";

                currentIndex--;
            }

            PlayCurrentScene();
        }

        private void PlayCurrentScene()
        {
            SceneView.Play();
        }

        private void PauseCurrentScene()
        {
            SceneView.Pause();
        }

        private void BuildAnimationFromJSON(int fileIndex)
        {
            SceneView.Animation = scenes[fileIndex];
            SceneView.HardwareAcceleration = false;
            
            // Only scenes 2, 3, 5 and 6 have merge paths turned off; all the others have them
            // turned on.
            if (fileIndex == 2 || fileIndex == 3 || 
                fileIndex == 5 || fileIndex == 6)
                SceneView.EnableMergePaths = false;
            else
                SceneView.EnableMergePaths = true;
        }

        //Indicators
        private void UpdateIndicators(int inactiveIndex, int activeIndex)
        {
            // The order matters: when both indexes are equal, the dot ends up active.
            Indicators.Children[inactiveIndex].BackgroundColor = indicatorColor_Inactive;
            Indicators.Children[activeIndex].BackgroundColor = indicatorColor_Active;
        }
    }

    public class SwipeContainer : ContentView
    {
        public event EventHandler<SwipedEventArgs> Swipe;
        public event EventHandler<EventArgs> Tap;

        /// <summary>
        /// The recognizers handle left swipes, right swipes and taps; other swipe directions are
        /// not recognized.
        /// </summary>
        public SwipeContainer()
        {
            GestureRecognizers.Add(GetSwipeGestureRecognizer(SwipeDirection.Left));
            GestureRecognizers.Add(GetSwipeGestureRecognizer(SwipeDirection.Right));
            GestureRecognizers.Add(GetTapGestureRecognizer());
        }

        private SwipeGestureRecognizer GetSwipeGestureRecognizer(SwipeDirection direction)
        {
            var swipeGesture = new SwipeGestureRecognizer { Direction = direction };
            // The event is raised again with the container as sender, so handlers get the
            // SwipeContainer and not the recognizer.
            swipeGesture.Swiped += (_, e) => Swipe?.Invoke(this, e);

            return swipeGesture;
        }

        private TapGestureRecognizer GetTapGestureRecognizer()
        {
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (sender, e) => Tap?.Invoke(this, e);

            return tapGesture;
        }
    }
}
