/*
 * Plain data holder for a street name and a street detail.
 */
namespace Zalraria.Services.Location
{
    public class Address
    {
        public string StreetName { get; set; }
        public string StreetDetail { get; set; }

        public Address()
        {
        }
    }
}
