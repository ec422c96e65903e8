/*
 * Per-feature attributes read from JSON. Snake_case keys are mapped explicitly and the other
 * properties rely on Newtonsoft's name matching. Nullable fields stay null when the feed omits
 * them.
 */
using System;
using Zalraria.Services.Models;
using Zalraria.Services.ScooterController;
using Newtonsoft.Json;

namespace Zalraria.Models
{
    public class MapFeatureProperties
    {
        string _Description;
        
        public int Id { get; set; }

        [JsonProperty(PropertyName = "parent_feature_id")]
        public int? ParentFeatureId { get; set; }

        public string Code { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }

        /// <summary>
        /// The setter rewrites each "&lt;br&gt;" as the platform newline so the text can be shown
        /// as plain lines; for example, "Open&lt;br&gt;24h" becomes "Open" and "24h" on two lines.
        /// Null or empty values are stored unchanged.
        /// </summary>
        public string Description
        {
            get => _Description;
            set
            {
                _Description = value;

                if (!string.IsNullOrEmpty(_Description))
                {
                    // Replace is ordinal and case-sensitive, so only the exact lowercase "<br>" is
                    // converted.
                    var formattedDescription = value.Replace("<br>", System.Environment.NewLine);

                    _Description = formattedDescription;
                }
            }
        }

        public MapFeatureGeodata Geodata { get; set; }
        public bool? Open { get; set; }
        public bool? Full { get; set; }
        
        [JsonProperty(PropertyName = "empty_docks")]
        public int? EmptyDocks { get; set; }
        
        [JsonProperty(PropertyName = "occupied_docks")]
        public int? OccupiedDocks { get; set; }
        
        [JsonProperty(PropertyName = "today_hours")]
        public string TodayHours { get; set; }
        public int? Number { get; set; }
        public int? Power { get; set; }
        
        [JsonProperty(PropertyName = "charging_enabled")]
        public bool? ChargingEnabled { get; set; }
        public int? Range { get; set; }
        public int? Distance { get; set; }

        public IgnitionState Ignition { get; set; }
        public Telematics Telematics { get; set; }
        
        /// <summary>
        /// Not nullable, so a missing key leaves it false.
        /// </summary>
        [JsonProperty(PropertyName = "leg_cover")]
        public bool LegCover { get; set; }
    }
}
