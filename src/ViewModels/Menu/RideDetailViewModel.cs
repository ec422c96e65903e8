/*
 * Shows one ride in detail. InitializeAsync first runs the onboarding check, then takes the Ride
 * passed by navigation and replaces it with full details from the profile service. It also sets
 * whether a fare breakdown exists. Failures show an alert, and an authentication failure clears
 * settings and returns to the home page.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using Zalraria.Models;
using Zalraria.Services.Logger;
using Zalraria.Services.Request.Exceptions;
using Zalraria.ViewModels.Menu;

namespace Zalraria.ViewModels.Menu
{
    public class RideDetailViewModel : MenuOptionsBaseViewModel
    {
        #region -----| Bindables |-----

        Ride _ride;
        public Ride Ride
        {
            get => _ride;
            set => SetProperty(ref _ride, value);
        }

        /// <summary>
        /// Starts true, so the breakdown counts as present until loading decides otherwise.
        /// </summary>
        bool _hasBrokendownFare = true;
        public bool HasBrokendownFare
        {
            get => _hasBrokendownFare;
            set => SetProperty(ref _hasBrokendownFare, value);
        }

        #endregion

        #region | Public methods |

        public override async Task InitializeAsync(object navigationData)
        {
            //Check if user has no pending steps to do in on-boarding, if so, redirect
            var shouldRedirect = await RedirectToOnboarding();
            if (shouldRedirect)
                return;
            
            // A null argument skips to the alert and back navigation at the end.
            if (navigationData != null)
            {
                Ride = navigationData as Ride;
                
                #region | Ride detail price breakdown |
                
                try
                {
                    LoggerService.Trace("Loading user's ride details", new LoggerData { Level = "debug", Type = "navigation" }, false);
                
                    // Ride is replaced only when the call succeeds; on failure it keeps the item
                    // passed in.
                    Ride = await ProfileService.GetRideDetails(Ride.Id);
                }
                catch (HttpRequestException exception)
                {
                    await LoggerService.SendReport(exception, new[] {"api-zalraria"});
                    
                    await DialogService.ShowAlertAsync("No podemos cargar el desglose del viaje.", "¡Ups!", "OK");
                    
                    return;
                }
                catch (ServiceAuthenticationException authenticationException)
                {
                    System.Console.Write(authenticationException);
                    
                    // An authentication failure clears settings and returns to the home page
                    // instead of showing an alert.
                    AppSettings.Clear();
                
                    await NavigationService.NavigateToAsync<HomeViewModel>();

                    return;
                }
                catch (Exception exception)
                {
                    // Any other failure is reported without tags and shown as a generic error.
                    await LoggerService.SendReport(exception);
                    
                    await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
                    
                    return;
                }
                finally
                {
                    // Finally runs on every exit from the try, including the returns in the
                    // catches, so the flag is recomputed from whichever Ride is held. Three
                    // breakdown entries give 3 > 0, which is true; a null list gives null > 0,
                    // which is false.
                    HasBrokendownFare = Ride.BrokenDownFare?.Count > 0;
                }
                
                #endregion
                
                return;
            }

            await DialogService.ShowAlertAsync("No podemos cargar el viaje.", "¡Ups!", "OK");
            await NavigationService.NavigateBackAsync();
        }

        #endregion
    }
}
