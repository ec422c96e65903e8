/*
 * Runs the country picker. On initialization it reads an embedded JSON resource into
 * CountriesList, groups the countries by the first letter of their Spanish name, and puts a fixed
 * group of frequent countries first. Picking a country raises CountrySelected with the calling
 * code prefixed by "+", then closes the modal. Callers must subscribe to CountrySelected before a
 * pick to receive the code.
 */
using Zalraria.Models.Onboarding;
using Zalraria.ViewModels.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Signup
{
    /// <summary>
    /// For example, a CallingCode of 52 arrives here as "+52".
    /// </summary>
    public class PickedCountryEventArgs : EventArgs
    {
        public string PickedCountryCode;

        public PickedCountryEventArgs(string countryCode)
        {
            PickedCountryCode = countryCode;
        }
    }

    public class CountriesListViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts with an empty delegate, so raising the event with no subscribers does not throw a
        /// null reference.
        /// </summary>
        public event EventHandler<PickedCountryEventArgs> CountrySelected =
            delegate { };

        public List<Country> CountriesList { get; set; } = new List<Country>();

        private ObservableCollection<CountriesGroup> _countriesGrouped;
        public ObservableCollection<CountriesGroup> CountriesGrouped
        {
            get { return _countriesGrouped; }
            set { SetProperty(ref _countriesGrouped, value); }
        }

        public override Task InitializeAsync(object navigationData)
        {
            LoadCountriesFromJsonFile();
            return base.InitializeAsync(navigationData);
        }

        /// <summary>
        /// Load countries from JSON file and groups them by first country letter.
        /// </summary>
        private void LoadCountriesFromJsonFile()
        {
            var assembly = typeof(CountriesListViewModel).GetTypeInfo().Assembly;
            // If no resource exists under this exact name, GetManifestResourceStream returns null
            // and the StreamReader constructor throws.
            var stream = assembly.GetManifestResourceStream("Zalraria.Droid.Assets.CountriesList.json");

            using (var reader = new StreamReader(stream))
            {
                var countriesListJson = reader.ReadToEnd();
                // Populate gives members missing from the JSON their default values instead of
                // leaving them unset.
                CountriesList = JsonConvert.DeserializeObject<List<Country>>(countriesListJson, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Populate });
            }


            // Countries with a null or empty Spanish name are left out of the letter groups.
            // Sorting before GroupBy keeps both the groups and their members alphabetical, e.g.
            // "Alemania" and "Argentina" both land under "A" in that order.
            var countriesGroups = CountriesList
                .Where(cty => !string.IsNullOrEmpty(cty.NameSpanish))
                .OrderBy(cty => cty.NameSpanish)
                .GroupBy(cty => cty.NameSpanish.Substring(0, 1))
                .Select(countriesGroup => new CountriesGroup(countriesGroup.Key, countriesGroup))
                .ToList();

            //Create main countries group
            var mainCountriesGroup = new CountriesGroup("Más frecuentes", new List<Country>
            {
                CountriesList.Single(x => x.CountryCode3.Equals("MEX")),
                CountriesList.Single(x => x.CountryCode3.Equals("ARG")),
                CountriesList.Single(x => x.CountryCode3.Equals("BRA")),
                CountriesList.Single(x => x.CountryCode3.Equals("COL")),
                CountriesList.Single(x => x.CountryCode3.Equals("ESP")),
                CountriesList.Single(x => x.CountryCode3.Equals("USA")),
                CountriesList.Single(x => x.CountryCode3.Equals("FRA")),
            });

            // The frequent group is built with Single, so initialization throws unless each of the
            // seven codes matches exactly one country. Those countries also stay in their letter
            // groups, so each appears twice. Index 0 puts the frequent group at the top.
            countriesGroups.Insert(0, mainCountriesGroup);

            CountriesGrouped = new ObservableCollection<CountriesGroup>(countriesGroups);
        }

        private ICommand _pickCountryCommand;
        /// <summary>
        /// Cached in a field so every read returns the same command instance.
        /// </summary>
        public ICommand PickCountryCommand =>
            _pickCountryCommand ?? (_pickCountryCommand = new Command<Country>(async (country) =>
            {
                await ExecutePickCountryAsync(country);
            }));

        private async Task ExecutePickCountryAsync(Country country)
        {
            // The event is raised before the modal closes, so subscribers get the code while the
            // picker is still on screen.
            CountrySelected(this, new PickedCountryEventArgs($"+{country.CallingCode}"));
            await ExecuteCloseModalAsync();
        }

        private ICommand _closeModalCommand;
        public ICommand CloseModalCommand
        {
            get
            {
                return _closeModalCommand ?? (_closeModalCommand = new Command(async () =>
               {
                   await ExecuteCloseModalAsync();
               }));
            }
        }

        private async Task ExecuteCloseModalAsync()
        {
            // IsBusy makes a second close a no-op while the first pop is under way.
            if (IsBusy)
                return;

            IsBusy = true;

            await NavigationService.PopModalAsync();

            IsBusy = false;
        }
    }
}
