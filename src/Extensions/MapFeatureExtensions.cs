/*
 * Builds map pins, icons and Spanish display text for MapFeature items, and tests whether a point
 * lies inside a feature's polygon. AsPin and AsScooterBackPin share ConvertToPin, which filters
 * out features that should not be drawn, sets the position, tag and label, and then assigns an
 * icon. Both methods also store the new pin on the feature itself, linking the two. Icon paths are
 * built as "Pins/<name><scale suffix>.png", with dock counts capped at 10. Labels combine the
 * display name, the station status and the charging-system text, separated by " • ".
 */
using Xamarin.Forms.GoogleMaps;

using Zalraria.Models;
using Zalraria.Helpers;
using Zalraria.Services.Location;
using Zalraria.Services.Models;

namespace Zalraria.Extensions
{
    public static class MapFeatureExtensions
    {
        /// <summary>
        /// Even-odd ray casting, treating longitude as x and latitude as y on a plane. Each edge
        /// runs from the previous vertex to the current one, starting with the edge from the last
        /// vertex to the first. A crossing is counted when the edge straddles the point's latitude
        /// and meets that horizontal line to the right of the point. For a point inside a square,
        /// exactly one edge lies to its right, so oddNodes ends true. For a point to the left of
        /// the square, two edges lie to its right, so oddNodes ends false.
        /// </summary>
        public static bool ContainsPoint(this MapFeature feature, double lat, double lng)
        {
            if (feature.Geometry.Coordinates == null || feature.Geometry.Coordinates.Count == 0)
                return false;

            var coords = feature.Geometry.Coordinates;
            int n = coords.Count;
            int j = 0;
            bool oddNodes = false;
            double x = lng;
            double y = lat;
            double xi, yi;
            double xj = coords[n - 1].Longitude;
            double yj = coords[n - 1].Latitude;

            for (; j < n; j++)
            {
                xi = xj;
                yi = yj;
                xj = coords[j].Longitude;
                yj = coords[j].Latitude;
                // The straddle test comes first and short-circuits, so the division runs only when
                // yi differs from yj, which keeps it away from a zero denominator.
                oddNodes ^= (((yi > y) != (yj > y)) && (x < (((xi - xj) * (y - yj)) / (yi - yj)) + xj));
            }

            return oddNodes;
        }

        /// <summary>
        /// Same as AsPin, except that the icon comes from GetRideIconPin.
        /// </summary>
        public static Pin AsScooterBackPin(this MapFeature mapFeature)
        {
            Pin pin = ConvertToPin(mapFeature);

            if (pin != null)
            {
                pin.Icon = GetRideIconPin(mapFeature);
                mapFeature.Pin = pin;
            }

            return pin;
        }

        public static Pin AsPin(this MapFeature mapFeature)
        {
            Pin pin = ConvertToPin(mapFeature);

            if (pin != null)
            {
                // fromScooterSelected is false here, so free-float and parked pins get the
                // non-orange icon.
                pin.Icon = BitmapDescriptorFactory.FromBundle(GetPinImage(mapFeature));
                mapFeature.Pin = pin;
            }

            return pin;
        }

        private static Pin ConvertToPin(MapFeature mapFeature)
        {
            var pin = new Pin();

            // Returns null, meaning no pin, for a null feature, for a virtual station with zero
            // occupied docks and for an Undefined type.
            if (mapFeature == null)
                return null;

            // Skip 0 virtual spot
            if (mapFeature.Type == MapFeatureType.VirtualStation && mapFeature.Properties.OccupiedDocks == 0)
                return null;

            if (mapFeature.Type == MapFeatureType.Undefined)
                return null;

            // Only the first coordinate places the pin, and a null coordinate falls back to a
            // default Position.
            var coord = mapFeature.Geometry.Coordinates[0];
            var positionPin = coord != null ? new Position(coord.Latitude, coord.Longitude) : new Position();

            pin.Position = positionPin;
            // The Tag carries the feature type on the pin.
            pin.Tag = mapFeature.Type;
            pin.Label = GetPinLabel(mapFeature);

            return pin;
        }

        /// <summary>
        /// For example, a closed station named Centro without a charging cable gives "Estación
        /// Centro • Cerrada • Sin cable de carga".
        /// </summary>
        public static string GetPinLabel(this MapFeature feature)
        {
            var pinLabel = GetDisplayName(feature);

            var chargingSystem = GetDisplayChargingSystem(feature);
            if (!string.IsNullOrEmpty(chargingSystem))
                pinLabel += $" • {chargingSystem}";

            return pinLabel;
        }

        /// <summary>
        /// Virtual stations are checked first. For other types the order is closed, then full, then
        /// the type itself, so a closed or full state overrides the type's own icon. An occupied
        /// count of 14 produces a name ending in "_10".
        /// </summary>
        private static string GetPinImage(MapFeature mapFeature, bool fromScooterSelected = false)
        {
            string imagePin = "Pins/";
            if (mapFeature.Type == MapFeatureType.VirtualStation)
            {
                imagePin += $"ic_virtual_spot_{ (mapFeature.Properties.OccupiedDocks < 10 ? mapFeature.Properties.OccupiedDocks : 10)}";
            }
            else
            {
                if (mapFeature.Properties.Open.HasValue && !mapFeature.Properties.Open.Value)
                {
                    imagePin += $"ic_charging_station_closed";
                }
                else if (mapFeature.Properties.Full.HasValue && mapFeature.Properties.Full.Value)
                {
                    imagePin += $"ic_charging_station_full_{ (mapFeature.Properties.OccupiedDocks < 10 ? mapFeature.Properties.OccupiedDocks : 10)}";
                }
                else if (mapFeature.Type == MapFeatureType.FreeFloat || mapFeature.Type == MapFeatureType.Parked)
                {
                    // GPS telematics picks the duplo icon, and any other telematics value picks
                    // the free-float icon. The selected state adds the orange variant.
                    if (mapFeature.Properties.Telematics == Telematics.GPS)
                        imagePin += fromScooterSelected ? "ic_pin_duplo_orange" : "ic_pin_duplo";
                    else
                        imagePin += fromScooterSelected ? "ic_pin_free_float_orange" : "ic_pin_free_float";
                }
                else if (mapFeature.Type == MapFeatureType.ParkingDock)
                {
                    imagePin += $"ic_parking_dock";
                }
                else if (mapFeature.Type == MapFeatureType.ChargingStation)
                {
                    imagePin += $"ic_charging_station_{ (mapFeature.Properties.OccupiedDocks < 10 ? mapFeature.Properties.OccupiedDocks : 10)}";
                }
                else
                {
                    // Any remaining type falls back to the empty charging-station icon.
                    imagePin += $"ic_charging_station_0";
                }
            }
            imagePin += MapHelper.GetPinIconScaleSuffix();
            return $"{imagePin}.png";
        }

        public static string GetDisplayName(this MapFeature feature)
        {
            var feautureText = string.Empty;

            // The null-conditional type lets a null feature, or a type not listed, end with an
            // empty string.
            switch (feature?.Type)
            {
                case MapFeatureType.FreeFloat:
                case MapFeatureType.Parked:
                    feautureText = feature.GetDisplayTelematics();
                    break;

                case MapFeatureType.ChargingStation:
                    feautureText = $"Estación {feature.Properties.Name}";

                    var stationStatus = feature.GetDisplayStationStatus();
                    if (!string.IsNullOrEmpty(stationStatus))
                        feautureText += $" • {stationStatus}";
                    break;

                case MapFeatureType.VirtualStation:
                    feautureText = $"Estación {feature.Properties.Name}";
                    break;
            }

            // Trim removes stray spaces, for example when the name is empty.
            return feautureText.Trim();
        }

        /// <summary>
        /// Empty when the feature is null or has no range; a range of 25 gives "25 km".
        /// </summary>
        public static string GetDisplayRange(this MapFeature feature)
        {
            string range = string.Empty;

            if (feature != null)
            {
                if (feature.Properties.Range.HasValue)
                {
                    range = $"{feature.Properties.Range.Value} km";
                }
            }
            return range;
        }
        /// <summary>
        /// Empty when the feature is null or has no power value; a power of 80 gives "80%".
        /// </summary>
        public static string GetDisplayPower(this MapFeature feature)
        {
            string power = string.Empty;

            if (feature != null)
            {
                if (feature.Properties.Power.HasValue)
                {
                    power = $"{feature.Properties.Power.Value}%";
                }
            }
            return power;
        }

        /// <summary>
        /// The default of true gives the orange selected variants for free-float and parked
        /// features.
        /// </summary>
        public static BitmapDescriptor GetIconPin(this MapFeature mapFeature, bool fromScooterSelected = true)
        {
            return BitmapDescriptorFactory.FromBundle(GetPinImage(mapFeature, fromScooterSelected));
        }

        /// <summary>
        /// GPS telematics gets the duplo back icon, and everything else gets the classic one.
        /// </summary>
        public static BitmapDescriptor GetRideIconPin(this MapFeature mapFeature)
        {
            string imagePin = "Pins/";

            if (mapFeature.Properties.Telematics == Telematics.GPS)
                imagePin += "ic_back_duplo";
            else

                imagePin += "ic_back_classic";

            imagePin += MapHelper.GetPinIconScaleSuffix();
            imagePin += ".png";
            return BitmapDescriptorFactory.FromBundle(imagePin);
        }

        public static string GetDisplayTelematics(this MapFeature feature)
        {
            var telematics = string.Empty;

            // The trailing space separates the model name from the number, for example "Duplo 12".
            telematics = feature.Properties.Telematics == Telematics.GPS ? "Duplo " : "Clásico ";
            telematics += feature.Properties.Number.Value;

            return telematics;
        }

        public static string GetDisplayStationStatus(this MapFeature feature)
        {
            // Closed wins over full, and a null flag counts as neither state.
            if (feature.Properties.Open.HasValue && !feature.Properties.Open.Value)
            {
                return "Cerrada";
            }

            if (feature.Properties.Full.HasValue && feature.Properties.Full.Value)
            {
                return "Llena";
            }

            return string.Empty;
        }

        public static string GetDisplayCapacity(this MapFeature feature)
        {
            // Any non-GPS telematics value is shown as the single-rider classic model, and the
            // following image helpers split on GPS the same way.
            if (feature.Properties.Telematics != Telematics.GPS)
                return "Individual";

            return "2 Personas";
        }
        /// <summary>
        /// Image name of the model picture: duplo for GPS, classic otherwise.
        /// </summary>
        public static string GetDisplayImageTelematics(this MapFeature feature)
        {
            if (feature.Properties.Telematics != Telematics.GPS)
                return "ic_clasico_real";

            return "ic_duplo_real";
        }
        /// <summary>
        /// Capacity illustration: two people for GPS, one person otherwise.
        /// </summary>
        public static string GetDisplayCapacityImage(this MapFeature feature)
        {
            if (feature.Properties.Telematics != Telematics.GPS)
                return "ic_person_on_scooter";

            return "ic_two_people_on_scooter";
        }
        /// <summary>
        /// Small model icon: duplo for GPS, classic otherwise.
        /// </summary>
        public static string GetDisplayIconTelematics(this MapFeature feature)
        {
            if (feature.Properties.Telematics != Telematics.GPS)
                return "ic_clasico_small";

            return "ic_duplo_small";
        }

        public static string GetDisplayChargingSystem(this MapFeature feature)
        {
            // Text appears only when charging is explicitly disabled, while null and true both
            // give an empty string.
            if (feature.Properties.ChargingEnabled.HasValue && !feature.Properties.ChargingEnabled.Value)
                return "Sin cable de carga";
            return "";
        }
    }
}
