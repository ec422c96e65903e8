/*
 * Loads the country picker's data from an embedded JSON resource and hands the chosen calling code
 * back to whoever opened the picker. InitializeAsync fills CountriesList and CountriesGrouped, so
 * the grouped list is empty until navigation has initialized the view model. Countries with a
 * Spanish name are grouped by the first letter of that name, and a fixed "Más frecuentes" group is
 * put at the top. Picking a country raises CountrySelected and then closes the modal through the
 * same busy-guarded close path used by CloseModalCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Models.Onboarding;
using Zalraria.Services.Navigation;
using Zalraria.ViewModels.Base;
using Zalraria.ViewModels.Signup;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class CountriesListViewModel : BaseViewModel
    {
        ObservableCollection<CountriesGroup> _countriesGrouped;
        
        /// <summary>
        /// Starts with an empty delegate, so raising the event with no subscribers does not throw.
        /// </summary>
        public event EventHandler<PickedCountryEventArgs> CountrySelected = delegate { };
        
        ICommand _pickCountryCommand;
        ICommand _closeModalCommand;

        public List<Country> CountriesList { get; set; } = new List<Country>();

        public override Task InitializeAsync(object navigationData)
        {
            LoadCountriesFromJsonFile();
            
            return base.InitializeAsync(navigationData);
        }

        public ObservableCollection<CountriesGroup> CountriesGrouped
        {
            get => _countriesGrouped;
            set => SetProperty(ref _countriesGrouped, value);
        }

        void LoadCountriesFromJsonFile()
        {
            // get countries from local json file
            var assembly = typeof(CountriesListViewModel).GetTypeInfo().Assembly;
            // If no resource has this name, the stream is null and the StreamReader constructor
            // below throws.
            System.IO.Stream stream = assembly.GetManifestResourceStream("Zalraria.Droid.Assets.CountriesList.json");

            using (var reader = new System.IO.StreamReader(stream))
            {
                var jsonText = reader.ReadToEnd();
                // With Populate, members that are missing from the JSON get their declared default
                // values instead of being left unset.
                CountriesList = JsonConvert.DeserializeObject<List<Country>>(jsonText,
                    new JsonSerializerSettings
                    {
                        DefaultValueHandling = DefaultValueHandling.Populate
                    }
                );
            }

            // For example, Brasil, Argentina and Alemania sort to Alemania, Argentina, Brasil and
            // become an "A" group with two countries and a "B" group with one. The first-letter
            // key is a single character, so a name starting with an accented letter gets its own
            // group.
            List<CountriesGroup> groupedList = CountriesList
                // remove those that do not have a spanish translation
                .Where(cty => !String.IsNullOrEmpty(cty.NameSpanish))
                // order by NameSpanish (alphabetically)
                .OrderBy(cty => cty.NameSpanish)
                // group by first letter from NameSpanish
                .GroupBy(cty => cty.NameSpanish.Substring(0, 1))
                
                // map to GroupedCountry data model
                .Select(countriesGroup => new CountriesGroup(countriesGroup.Key, countriesGroup))
                .ToList();
            
            // Single searches the full unfiltered list and throws if a code matches no country or
            // more than one. These countries also still appear in their letter groups.
            var group = new CountriesGroup 
                ("Más frecuentes", new List<Country>
                {
                    CountriesList.Single(x => x.CountryCode3.Equals("MEX")),
                    CountriesList.Single(x => x.CountryCode3.Equals("ARG")),
                    CountriesList.Single(x => x.CountryCode3.Equals("BRA")),
                    CountriesList.Single(x => x.CountryCode3.Equals("COL")),
                    CountriesList.Single(x => x.CountryCode3.Equals("ESP")),
                    CountriesList.Single(x => x.CountryCode3.Equals("USA")),
                    CountriesList.Single(x => x.CountryCode3.Equals("FRA")),
                    
                });
            
            // Index 0 puts the frequent group before every letter group.
            groupedList.Insert(0, group);

            CountriesGrouped = new ObservableCollection<CountriesGroup>(groupedList);

        }

        #region PickCountry command

        /// <summary>
        /// Built on first read and cached, so bindings share one instance.
        /// </summary>
        public ICommand PickCountryCommand => _pickCountryCommand ?? (_pickCountryCommand = new Command<Country>(
            async (Country country) => await ExecutePickCountryAsync(country)
            ));

        async Task ExecutePickCountryAsync(Country country)
        {
            // A CallingCode of 52 is sent as "+52". Subscribers are notified before the modal
            // starts closing.
            CountrySelected(this, new PickedCountryEventArgs($"+{country.CallingCode}"));
            await ExecuteCloseModalAsync();
        }
        #endregion

        #region CloseModal command
        public ICommand CloseModalCommand => _closeModalCommand ?? 
                                             (_closeModalCommand = new Command(
                                                 async () => await ExecuteCloseModalAsync())
                                             );

        async Task ExecuteCloseModalAsync()
        {
            // A second close request while a pop is in progress returns at once, which prevents a
            // double pop.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            await NavigationService.PopModalAsync();
            IsBusy = false;
        }
        #endregion
    }
}
