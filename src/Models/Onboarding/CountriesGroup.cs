/*
 * An observable list of countries labelled by Key, filled by copying the given sequence at
 * construction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zalraria.Models.Onboarding
{
    public class CountriesGroup : ObservableCollection<Country>
    {
        public string Key { get; set; }

        public CountriesGroup(string key, IEnumerable<Country> countries) : base(countries)
        {
            Key = key;
        }
    }
}
