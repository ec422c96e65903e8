/*
 * Turns a notification's target name into navigation, using the navigation service resolved from
 * Locator on each call. viewName must match a case label exactly. Any other name, including null,
 * navigates nowhere and the task simply completes. ActionData and ActionText supply a parameter,
 * an address or a title, depending on the target.
 */
using System.Threading.Tasks;
using Zalraria.Models;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Base;
using Zalraria.ViewModels.Menu;
using Zalraria.ViewModels.Promotions;

namespace Zalraria.Helpers
{
    public static class PopupHelper
    {
        public static async Task OpenViewModelFromNotificationAsync(string viewName, string ActionData = "", string ActionText = "")
        {
            var navigationService = Locator.Instance.Resolve<Services.Navigation.INavigationService>();

            switch (viewName)
            {
                case "Profile":
                    await navigationService.NavigateToAsync<ProfileViewModel>();
                    break;

                case "Payments":
                    await navigationService.NavigateToAsync<PaymentsViewModel>();
                    break;

                case "Ecocash":
                    await navigationService.NavigateToAsync<EcocashViewModel>();
                    break;

                case "RideList":
                    await navigationService.NavigateToAsync<RideListViewModel>();
                    break;

                case "WinEcocash":
                    await navigationService.NavigateToAsync<WinEcocashViewModel>();
                    break;

                case "PromoCode":
                    // The promo code is stored in settings before navigating, so it is already
                    // saved when PromocodeViewModel opens.
                    AppSettings.PromoCodeReceived = ActionText;
                    await navigationService.NavigateToAsync<PromocodeViewModel>();
                    break;

                case "RideFeedback":
                    // Feedback opens modally with a null parameter.
                    await navigationService.NavigateToModalAsync<RideFeedbackExtendedViewModel>(null);
                    break;

                case "Rewards":
                    // ActionData is passed through unchanged as the navigation parameter.
                    await navigationService.NavigateToAsync<RewardsViewModel>(ActionData);
                    break;

                case "ExternalWebView":
                    // ActionData is used as the full address and ActionText as the page title.
                    var parametersExternalWeb = new WebViewParams { Title = ActionText, Url = ActionData, ActionsVisible = true };
                    await navigationService.NavigateToAsync<ExternalWebViewModel>(parametersExternalWeb);
                    break;

                case "SyraRioWebView":
                    // ActionData is joined directly after a fixed base address with no separator
                    // added, so any leading slash must already be part of ActionData.
                    var parametersSyraRioWeb = new WebViewParams { Title = ActionText, Url = "https://mi.app.example" + ActionData, ActionsVisible = true };
                    await navigationService.NavigateToAsync<SyraRioViewModel>(parametersSyraRioWeb);
                    break;
            }
        }
    }
}
