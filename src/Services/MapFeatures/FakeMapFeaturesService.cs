/*
 * Returns hard-coded map features for the same interface as the network-backed service. GetAll,
 * GetNearest and GetParked wait 500 ms, ignore their arguments and build a fresh list on each
 * call, so a caller that changes a result does not affect later calls. GetStations,
 * GetStationsEssentials and GetZones complete at once with empty lists. Every populated feature
 * carries exactly one coordinate in its geometry.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Zalraria.Models;
using Zalraria.Services.Request;
using Zalraria.Services.Location;

namespace Zalraria.Services.MapFeatures
{
    public class FakeMapFeaturesService : IMapFeaturesService
    {
        public FakeMapFeaturesService()
        {
        }

        /// <summary>
        /// Yields four features: three charging stations and one free-float feature. Only the first
        /// station fills in the descriptive and dock fields. The other two stations set just Id,
        /// Address, Name and Code, so their remaining properties keep their type defaults.
        /// </summary>
        public async Task<IEnumerable<MapFeature>> GetAll()
        {
            // The half-second wait means callers see a pending task first, as they would with a
            // real request.
            await Task.Delay(500);
            return new List<MapFeature>
            {
                new MapFeature
                {
                    // This station reports 4 empty and 2 occupied docks, with Open true and Full
                    // false. It is the only entry in this list with dock data.
                    Type = MapFeatureType.ChargingStation,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<ILocation>{ new LatLongLocation(19.4022224, -99.1808738) }
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 25,
                        Code = "CIE",
                        Name = "Oficina Central (HQ)",
                        Address = "Calle Ejemplo 100",
                        Description = "Oficinas",
                        Open = true,
                        Full = false,
                        EmptyDocks = 4,
                        OccupiedDocks = 2,
                    }
                },
                new MapFeature
                {
                    Type = MapFeatureType.ChargingStation,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<ILocation>{ new LatLongLocation(19.429261, -99.178572) }
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 125,
                        Address = "Leibnitz 120",
                        Name = "City Express Anzures",
                        Code = "CIE",
                    }
                },
                new MapFeature
                {
                    Type = MapFeatureType.ChargingStation,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<ILocation>{ new LatLongLocation(19.411813, -99.185267) }
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 67,
                        Address = "Juan Cano 87",
                        Name = "General Juan Cano 87",
                        Code = "CIE",
                    }
                },
                new MapFeature
                {
                    Type = MapFeatureType.FreeFloat,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<ILocation>{ new LatLongLocation(19.4042324, -99.1808738) }
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 295,
                        Number = 34,
                        Power = 100,
                        Range = 49
                    }
                }
            };
        }

        /// <summary>
        /// Latitude, longitude and onlyStations are all ignored, so even onlyStations = true
        /// returns only free-float features. All five entries share ParentFeatureId 166. They come
        /// sorted by ascending Distance (4, 12, 34, 90, 161), which suits code that takes the first
        /// item as the nearest.
        /// </summary>
        public async Task<IList<MapFeature>> GetNearest(double latitude, double longitude, bool onlyStations = false)
        {
            await Task.Delay(500);
            // The list is a List<MapFeature>, which satisfies the IList return type without a
            // cast.
            return new List<MapFeature>
            {
                new MapFeature
                {
                    // This is the closest entry. Its Id 178 and Number 98 also appear in the first
                    // result of GetParked, so the two methods return overlapping data.
                    Type = MapFeatureType.FreeFloat,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<ILocation>{ new LatLongLocation(19.406644865317, -99.170131487535) }
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 178,
                        ParentFeatureId = 166,
                        Number = 98,
                        Power = 43,
                        Range = 32,
                        Distance = 4
                    }
                },
                new MapFeature
                {
                    Type = MapFeatureType.FreeFloat,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<ILocation>{ new LatLongLocation(19.406707, -99.170191) }
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 11031,
                        ParentFeatureId = 166,
                        Number = 477,
                        Power = 48,
                        Range = 28,
                        Distance = 12
                    }
                },
                new MapFeature
                {
                    Type = MapFeatureType.FreeFloat,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<ILocation>{ new LatLongLocation(19.406657, -99.169768) }
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 487,
                        ParentFeatureId = 166,
                        Number = 251,
                        Power = 55,
                        Range = 23,
                        Distance = 34
                    }
                },
                new MapFeature
                {
                    Type = MapFeatureType.FreeFloat,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<ILocation>{ new LatLongLocation(19.407339, -99.169652) }
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 407,
                        ParentFeatureId = 166,
                        Number = 192,
                        Power = 94,
                        Range = 38,
                        Distance = 90
                    }
                },
                new MapFeature
                {
                    Type = MapFeatureType.FreeFloat,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<ILocation>{ new LatLongLocation(19.407462, -99.171357) }
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 142,
                        ParentFeatureId = 166,
                        Number = 144,
                        Power = 99,
                        Range = 31,
                        Distance = 161
                    }
                },
            };
        }

        /// <summary>
        /// parentFeatureId is ignored, and the method always returns three Parked features that
        /// share one coordinate, with Range values 1, 87 and 100. Only Id, Number and Range are set
        /// in their properties, so fields such as Power and Distance keep their defaults.
        /// </summary>
        public async Task<IEnumerable<MapFeature>> GetParked(int parentFeatureId)
        {
            // Same half-second wait as the other populated methods.
            await Task.Delay(500);
            return new List<MapFeature>
            {
                new MapFeature
                {
                    // All three entries use this type, so code that filters by
                    // MapFeatureType.Parked keeps the whole list.
                    Type = MapFeatureType.Parked,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<ILocation>
                        {
                            new LatLongLocation(19.4042224, -99.1808738)
                        }
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 178,
                        Number = 98,
                        Range = 1
                    }
                },
                new MapFeature
                {
                    Type = MapFeatureType.Parked,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<ILocation>
                        {
                            new LatLongLocation(19.4042224, -99.1808738)
                        }
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 368,
                        Number = 225,
                        Range = 87
                    }
                },
                new MapFeature
                {
                    Type = MapFeatureType.Parked,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<ILocation>
                        {
                            new LatLongLocation(19.4042224, -99.1808738)
                        }
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 396,
                        Number = 185,
                        Range = 100
                    }
                }
            };
        }

        /// <summary>
        /// Both date arguments are ignored and an empty list comes back at once. The explicit
        /// IEnumerable type argument is needed because Task.FromResult would otherwise infer
        /// Task&lt;List&lt;MapFeature&gt;&gt;, which does not convert to the declared return type.
        /// </summary>
        public Task<IEnumerable<MapFeature>> GetStations(string stationsDateLastQuery = "", string polygonsDateLastQuery = "")
        {
            return Task.FromResult<IEnumerable<MapFeature>>(new List<MapFeature>());
        }

        /// <summary>
        /// Completes immediately with an empty list, so callers receive no essentials data.
        /// </summary>
        public Task<IEnumerable<MapFeature>> GetStationsEssentials()
        {
            return Task.FromResult<IEnumerable<MapFeature>>(new List<MapFeature>());
        }

        /// <summary>
        /// No zones are returned. The empty list lets callers iterate without a null check.
        /// </summary>
        public Task<IEnumerable<MapFeature>> GetZones()
        {
            return Task.FromResult<IEnumerable<MapFeature>>(new List<MapFeature>());
        }
    }
}
