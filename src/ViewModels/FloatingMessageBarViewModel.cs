/*
 * Backs a floating status bar on the map screen. Show makes the bar visible and, for each known
 * message type, turns on the activity indicator and builds a FormattedString of spans for binding.
 * A type without a case only sets visibility and leaves the previous content in place. Hide clears
 * all three properties.
 */
using System;
using Zalraria.Extensions;
using Zalraria.ViewModels.Base;
using Xamarin.Forms;

namespace Zalraria.ViewModels
{
    public class FloatingMessageBarViewModel : BaseViewModel
    {
        #region Properties

        private bool _floatingMessageBarVisible;
        public bool FloatingMessageBarVisible
        {
            get => _floatingMessageBarVisible;
            set => SetProperty(ref _floatingMessageBarVisible, value);
        }

        private bool _FMBActivityIndicatorVisible;
        public bool FMBActivityIndicatorVisible
        {
            get => _FMBActivityIndicatorVisible;
            set => SetProperty(ref _FMBActivityIndicatorVisible, value);
        }

        private FormattedString _FMBFormattedContent;
        public FormattedString FMBFormattedContent
        {
            get => _FMBFormattedContent;
            set => SetProperty(ref _FMBFormattedContent, value);
        }

		/// <summary>
		/// Resolved from the locator on each access and read only when building the
		/// scooter-connection message.
		/// </summary>
		MainMapViewModel _mainMapVM => Zalraria.ViewModels.Base.Locator.Instance.Resolve<MainMapViewModel>();

		#endregion

		#region Methods

		public void Show(FloatingMessageType floatingMessage)
        {
            FloatingMessageBarVisible = true;

            switch (floatingMessage)
            {
                case FloatingMessageType.FinishingRide:
                        FMBActivityIndicatorVisible = true;
                        var f = new FormattedString();
                        // The first line is bold, and an explicit newline span places the second
                        // line, in white, below it.
                        f.Spans.Add(new Span { Text = "Estamos terminando tu viaje...", FontAttributes = FontAttributes.Bold });
                        f.Spans.Add(new Span { Text = Environment.NewLine });
                        f.Spans.Add(new Span { Text = "Mantén tu app abierta", TextColor = Color.White });
                        FMBFormattedContent = f;
                    break;
                case FloatingMessageType.UpdatingUserLocation:
                        FMBActivityIndicatorVisible = true;
                        var f2 = new FormattedString();
                        f2.Spans.Add(new Span { Text = "Actualizando tu ubicación..." });
                        FMBFormattedContent = f2;
                    break;
                case FloatingMessageType.ConnectingToScooter:
                        // A null selected scooter makes this null, and interpolation then renders
                        // only the ellipsis in the bold span.
                        var telematics = _mainMapVM.ScooterSelected?.GetDisplayTelematics();
                        FMBActivityIndicatorVisible = true;
                        var f3 = new FormattedString();
        			    f3.Spans.Add(new Span { Text = "Conectando con tu " });
        			    f3.Spans.Add(new Span { Text = $"{telematics}...", FontAttributes = FontAttributes.Bold });
        			    FMBFormattedContent = f3;
                    break;
            }
        }
        
		public void Hide()
        {
            FloatingMessageBarVisible = false;
            // Clearing the content keeps an old message from showing when the bar is shown next
            // with a type that has no case.
            FMBFormattedContent = null;
            FMBActivityIndicatorVisible = false;
        }

        #endregion
    }
}
