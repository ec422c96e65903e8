/*
 * Loads the user's ride history on initialization, keeps the raw list in rides, exposes a grouped
 * version through RideCollection, and opens RideDetailViewModel for a selected ride.
 */
using Zalraria.Models;
using Zalraria.Services.Logger;
using Zalraria.Services.Request.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Menu
{
	public class RideListViewModel : MenuOptionsBaseViewModel
	{
		User User;
		
		ObservableCollection<GroupedEcocash> rideCollection = new ObservableCollection<GroupedEcocash>();
		/// <summary>
		/// Holds the ungrouped rides as they come from the profile; RideCollection is built from
		/// this list.
		/// </summary>
		public List<Ride> rides { get; set; } = new List<Ride>();

		public ObservableCollection<GroupedEcocash> RideCollection
		{
			get => rideCollection;
			set => SetProperty(ref rideCollection, value);
		}

		public override async Task InitializeAsync(object navigationData)
		{
			// Onboarding redirection check
			bool ShouldRedirect = await RedirectToOnboarding();
			if (ShouldRedirect) return;

			try
			{
				LoggerService.Trace("Loading user's ride details", new LoggerData { Level = "debug", Type = "navigation" });
				User = await ProfileService.GetRideHistory();
				rides = User.Profile.RideHistory;
				// Uses the same ListGrouping.GroupList helper as the Ecocash list, so rides are
				// grouped into GroupedEcocash items.
				RideCollection = Utils.ListGrouping.GroupList(rides);
			}
			catch (HttpRequestException httpEx)
			{
				await LoggerService.SendReport(httpEx, new[] { "api-zalraria" });
				await DialogService.ShowAlertAsync(httpEx.Message.ToLower() == "an error occurred while sending the request" ? "No pudimos completar esa petición." : httpEx.Message, "¡Ups!", "OK");
			}
			catch (ServiceAuthenticationException authException)
			{
				Console.Write(authException);
				// Clears stored settings and returns to HomeViewModel when the server rejects
				// authentication.
				AppSettings.Clear();
                await NavigationService.NavigateToAsync<HomeViewModel>();
			}
			catch (Exception e)
			{
				await LoggerService.SendReport(e);
				await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
			}
		}


        /// <summary>
        /// Builds a new Command on each read; the tapped Ride is passed unchanged as navigation
        /// data to RideDetailViewModel.
        /// </summary>
        public ICommand RideSelectedCommand => new Command<Ride>(OnSelectRide);

        async void OnSelectRide(Ride item)
        {
            await NavigationService.NavigateToAsync<RideDetailViewModel>(item);
        }
	}

}
