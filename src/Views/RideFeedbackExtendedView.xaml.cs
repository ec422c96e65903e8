/*
 * Code-behind for a rating page that stores the tapped star count and redraws the star images.
 * Each multi-line field forwards its edits to a view-model command. Every handler does nothing
 * while BindingContext is not a RideFeedbackExtendedViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zalraria.ViewModels;

namespace Zalraria.Views
{
    /// <summary>
    /// The rating modal after a ride. Stars set StarsRating; each incident editor hands its text
    /// to the view model's matching *TextChangedCommand.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RideFeedbackExtendedView : ContentPage
    {
        public RideFeedbackExtendedView()
        {
            InitializeComponent();
        }

        RideFeedbackExtendedViewModel ViewModel => BindingContext as RideFeedbackExtendedViewModel;

        void OnStarTapped(object sender, System.EventArgs e)
        {
            if (ViewModel == null)
                return;

            // The tap's parameter must be a string holding a whole number; for example "3" gives a
            // rating of 3.
            var rating = int.Parse((string)((TappedEventArgs)e).Parameter);
            ViewModel.StarsRating = rating;
            // Every child of Stars must be an Image. With a rating of 3, children 0 to 2 get the
            // full star and the rest the empty one.
            for (int i = 0; i < Stars.Children.Count; i++)
                ((Image)Stars.Children[i]).Source = i < rating ? "ic_star_full" : "ic_star_empty";
        }

        /// <summary>
        /// Each handler passes the field's whole new text, not just the typed change.
        /// </summary>
        void OnTiresTextChanged(object sender, TextChangedEventArgs e) => ViewModel?.TiresTextChangedCommand.Execute(e.NewTextValue);
        void OnBrakesTextChanged(object sender, TextChangedEventArgs e) => ViewModel?.BrakesTextChangedCommand.Execute(e.NewTextValue);
        void OnHelmetTextChanged(object sender, TextChangedEventArgs e) => ViewModel?.HelmetTextChangedCommand.Execute(e.NewTextValue);
        void OnLightsTextChanged(object sender, TextChangedEventArgs e) => ViewModel?.LightsTextChangedCommand.Execute(e.NewTextValue);
        void OnRearboxTextChanged(object sender, TextChangedEventArgs e) => ViewModel?.RearboxTextChangedCommand.Execute(e.NewTextValue);
        void OnAppTextChanged(object sender, TextChangedEventArgs e) => ViewModel?.AppTextChangedCommand.Execute(e.NewTextValue);
        void OnOtherTextChanged(object sender, TextChangedEventArgs e) => ViewModel?.OtherTextChangedCommand.Execute(e.NewTextValue);
    }
}
