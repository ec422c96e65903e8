/*
 * Loads the user's Ecocash history when the page is initialized and exposes it, grouped, for the
 * list view through Grouped. If the server rejects authentication, stored settings are cleared and
 * the app returns to HomeViewModel; other failures are reported and shown as alerts.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Zalraria.Models;
using Zalraria.Services;
using Zalraria.Services.Logger;
using Zalraria.Services.Request.Exceptions;
using Zalraria.Utils;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Menu
{
    public class EcocashViewModel : MenuOptionsBaseViewModel
    {
        /// <summary>
        /// Starts as an empty collection, so the bound list has a value before InitializeAsync
        /// finishes.
        /// </summary>
        ObservableCollection<GroupedEcocash> grouped = new ObservableCollection<GroupedEcocash>();
        public ObservableCollection<GroupedEcocash> Grouped
        {
            get => grouped;
            set => SetProperty(ref grouped, value);
        }
        User user;
        public User User
        {
            get => user;
            set => SetProperty(ref user, value);
        }
        #region Init
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Zalraria.ViewModels.Menu.EcocashViewModel"/> class.
        /// </summary>
        public EcocashViewModel()
        {
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // Onboarding redirection check
            bool ShouldRedirect = await RedirectToOnboarding();
            // The redirect check comes first; when it asks to redirect, no history is loaded.
            if (ShouldRedirect) return;

            try
            {
                LoggerService.Trace("Loading user's Ecocash info", new LoggerData { Level = "debug", Type = "navigation" });
                User = await ProfileService.GetEcocashHistory();
                // History entries are wrapped in an ObservableCollection and handed to
                // ListGrouping.GroupList, whose result replaces Grouped as a whole.
                var totals = new ObservableCollection<Ecocash>(User.Profile.EcocashHistory);
                Grouped = ListGrouping.GroupList(totals);
            }
            catch (HttpRequestException httpEx)
            {
                await LoggerService.SendReport(httpEx, new[] { "api-zalraria" });
                // The generic English transport message is matched case-insensitively via ToLower
                // and replaced with a Spanish fallback; any other message is shown as is.
                await DialogService.ShowAlertAsync(httpEx.Message.ToLower() == "an error occurred while sending the request" ? "No pudimos completar esa petición." : httpEx.Message, "¡Ups!", "OK");
            }
            catch (ServiceAuthenticationException authException)
            {
                Console.Write(authException);
                // Stored settings are cleared before navigating home, so the next screen starts
                // without them.
                AppSettings.Clear();
                await NavigationService.NavigateToAsync<HomeViewModel>();
            }
            catch (Exception e)
            {
                await LoggerService.SendReport(e);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
        }
        #endregion
    }

}
