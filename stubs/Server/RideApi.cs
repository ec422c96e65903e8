// Stand-in for the Zalraria app backend: map features, user status, bookings, rides (times and fares),
// ratings and the scooter commands (ignition state, remote diagnosis).
using System.Globalization;
using System.Text.Json.Nodes;
using static Zalraria.Server.Json;

namespace Zalraria.Server;

public static class RideApi
{
    static ApiError Bad(string message) => new(400, message);

    /// <summary>During a ride the scooter goes where its rider reports being.</summary>
    static void Follow(ServerState s, User u, JsonNode loc)
    {
        double lat = Num(Str(loc?["latitude"])), lng = Num(Str(loc?["longitude"]));
        if (u?.Ride == null || (lat == 0 && lng == 0)) return;
        var sc = s.Get(u.Ride.ScooterId);
        (sc.Lat, sc.Lng) = (lat, lng);
    }

    static void CheckScooter(ServerState s, User u, Feature sc, int fromStationId)
    {
        if (sc == null || !sc.IsScooter) throw Bad("No encontramos ese scooter.");
        if (sc.Holder != null && sc.Holder != u.ClientId) throw Bad("Este scooter ya no está disponible. Elige otro.");
        if (sc.Parent != fromStationId) throw Bad("Ese scooter ya no está en esa estación. Da tap en \"Actualizar\".");
        if (s.Get(sc.Parent) is { IsStation: true, Open: false }) throw Bad("La estación está cerrada.");
        if (u.PendingCharge != null) throw new ApiError(402, u.PendingCharge);
    }

    public static void Map(Routes r)
    {
        // ---------- map ----------
        r.Api("GET", "estaciones/get_stations.json", q =>
        {
            var s = q.S;
            var since = DateTime.TryParseExact(q.Q("stationsDateLastQuery"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : (DateTime?)null;
            if (since == null || q.Q("essentialsOnly") == "true") return s.Features.Where(f => f.IsStation || f.IsZone).Select(f => s.F(f));
            // Changes only: properties without geometry, merged by id in the app.
            return s.Features.Where(f => f.IsStation && f.Changed >= since).Select(f => new
            {
                type = f.Type,
                properties = new Dictionary<string, object> { ["id"] = f.Id, ["open"] = f.Open, ["full"] = s.Full(f), ["occupied_docks"] = s.Occupied(f) },
            });
        });

        r.Api("GET", "estaciones/get_nearest_map_features.json", q =>
        {
            var s = q.S;
            double lat = q.QD("latitude"), lng = q.QD("longitude");
            var stationsOnly = q.Q("stationsOnly") == "true";
            return s.Features
                .Where(f => f.IsStation || (!stationsOnly && f.IsScooter && f.Holder == null && s.Get(f.Parent)?.IsZone == true))
                .Select(f => (f, d: Geo.Meters(lat, lng, f.Lat, f.Lng))).Where(x => x.d <= 5000).OrderBy(x => x.d)
                .Select(x => s.F(x.f, x.d));
        });

        r.Api("GET", "estaciones/get_parked.json", q =>
        {
            var s = q.S;
            var st = s.Get((int)q.QD("parentFeatureId"));
            if (st?.IsStation != true) return Array.Empty<object>();
            return new[] { s.F(st) }.Concat(s.Features.Where(f => f.IsScooter && f.Parent == st.Id && f.Holder == null).Select(f => s.F(f)));
        });

        r.Api("GET", "estaciones/get_map_features.json", q =>
        {
            var s = q.S;
            var freeFloat = q.Q("freeFloat") == "true";
            return s.Features.Where(f => !f.IsScooter || (f.Holder == null && (freeFloat || s.Get(f.Parent)?.IsStation == true))).Select(f => s.F(f));
        });

        r.Api("GET", "estaciones/get_polygons.json", q => q.S.Features.Where(f => f.IsZone).Select(f => q.S.F(f)));

        // ---------- status ----------
        r.Api("GET", "clientes/get_status.json", q =>
        {
            var (s, u) = (q.S, q.U);
            return new
            {
                status = u.Ride != null ? "Riding" : u.Booking != null ? "Booking" : "Ready", message = "", rideCount = s.Done(u).Count(),
                booking = u.Booking == null ? null : s.BookingJson(u.Booking), ride = u.Ride == null ? null : s.RideJson(u.Ride), userProfile = s.Profile(u),
            };
        });

        r.Api("GET", "clientes/get_ride_details.json", q =>
        {
            var (s, u) = (q.S, q.U);
            var ride = s.Rides.FirstOrDefault(x => x.Id == (int)q.QD("rideId") && x.ClientId == u.ClientId) ?? throw new ApiError(404, "No encontramos ese viaje.");
            return s.RideJson(ride);
        });

        // ---------- bookings ----------
        r.Api("POST", "reservaciones/create.json", q =>
        {
            var (s, u) = (q.S, q.U);
            if (u.Ride != null) throw Bad("Tienes un viaje en curso.");
            if (u.Booking != null) throw Bad("Ya tienes una reservación activa.");
            var sc = s.Get(q.BI("scooterId"));
            CheckScooter(s, u, sc, q.BI("fromStationId"));
            u.Booking = new Booking { Id = s.NextId(), ScooterId = sc.Id, StationId = sc.Parent.Value, From = DateTime.Now };
            sc.Holder = u.ClientId;
            return s.BookingJson(u.Booking);
        });

        r.Api("POST", "reservaciones/cancel.json", q =>
        {
            var u = q.U;
            if (u.Booking == null) return new { };   // already expired or cancelled
            if (u.Booking.Id != q.BI("id")) throw Bad("Esa reservación no es la tuya.");
            q.S.Release(u);
            return new { };
        });

        // ---------- rides ----------
        r.Api("POST", "viajes/start.json", q =>
        {
            var (s, u) = (q.S, q.U);
            if (u.Ride != null) throw Bad("Ya tienes un viaje en curso.");
            var sc = s.Get(q.BI("scooterId"));
            if (u.Booking != null && u.Booking.ScooterId != sc?.Id) throw Bad("Tienes reservado otro scooter. Cancela tu reservación primero.");
            CheckScooter(s, u, sc, q.BI("fromStationId"));
            var ride = new Ride { Id = s.NextId(), ClientId = u.ClientId, ScooterId = sc.Id, FromId = sc.Parent.Value, Start = DateTime.Now, StartLat = sc.Lat, StartLng = sc.Lng };
            (u.Booking, u.Ride, sc.Holder, sc.InRide) = (null, ride, u.ClientId, true);
            s.Get(sc.Parent).Changed = DateTime.Now;
            s.Rides.Add(ride);
            return s.RideJson(ride);
        });

        r.Api("POST", "viajes/finish.json", q =>
        {
            var (s, u) = (q.S, q.U);
            var id = q.BI("id");
            if (u.Ride == null && s.Done(u).FirstOrDefault(x => x.Id == id) is { } done) return s.RideJson(done);   // a resent finish
            if (u.Ride == null || u.Ride.Id != id) throw Bad("No tienes un viaje en curso.");
            var (ride, sc, dest) = (u.Ride, s.Get(u.Ride.ScooterId), s.Get(q.BI("toDestinationId")));
            Follow(s, u, q.Body?["userLocation"]);
            if (dest == null || dest.IsScooter) throw Bad("Elige una estación o una Zona Zalraria para terminar tu viaje.");
            if (dest.IsStation)
            {
                if (!dest.Open) throw Bad("La estación está cerrada. Elige otra estación o una Zona Zalraria.");
                if (Geo.Meters(sc.Lat, sc.Lng, dest.Lat, dest.Lng) > 300) throw Bad($"Tu scooter está lejos de la estación {dest.Name}. Acércate para terminar tu viaje.");
                if (s.Full(dest)) throw new ApiError(409, "La estación está llena.", new { error = "ESTACION_LLENA", msg = $"La estación {dest.Name} está llena." });
                (sc.Lat, sc.Lng) = (dest.Lat, dest.Lng);
            }
            else if (!Geo.Inside(sc.Lat, sc.Lng, dest.Ring))
                throw Bad("Estás fuera de la Zona Zalraria. Acércate a una estación o zona para terminar tu viaje.");
            (ride.ToId, ride.Finish, ride.EndLat, ride.EndLng) = (dest.Id, DateTime.Now, sc.Lat, sc.Lng);
            s.Close(u, ride, true);
            (sc.Parent, sc.Holder, sc.InRide, sc.Ignition, sc.Changed, dest.Changed, u.Ride) = (dest.Id, null, false, "poweredOff", DateTime.Now, DateTime.Now, null);
            return s.RideJson(ride);
        });

        r.Api("POST", "clientes/rate_trip.json", q =>
        {
            var (s, u) = (q.S, q.U);
            var ride = s.Done(u).FirstOrDefault(x => x.Id == q.BI("tripId")) ?? throw new ApiError(404, "No encontramos ese viaje.");
            var rating = q.BI("rating");
            if (rating is < 1 or > 5) throw Bad("La calificación debe ser de 1 a 5 estrellas.");
            (ride.Rating, ride.Incidents) = (rating, q.Body?["incidents"]?.DeepClone());
            return new { };
        });

        r.Api("POST", "clientes/feedback.json", q =>
        {
            q.S.Record(new JsonObject { ["call"] = "feedback", ["clientId"] = q.U.ClientId, ["body"] = q.Body?.DeepClone() });
            return new { };
        });

        r.Api("POST", "eventos_app/track_ecometrics_events.json", q =>
        {
            var u = q.UserOrNull ?? q.S.ById(q.B("clientId"));
            foreach (var e in q.Body?["events"] as JsonArray ?? []) Follow(q.S, u, e?["location"]);
            q.S.Record(new JsonObject { ["call"] = "track_ecometrics_events", ["clientId"] = u?.ClientId, ["body"] = q.Body?.DeepClone() });
            return new { };
        });

        // Not an app call: the ridden scooter's own GPS, which the host reports when the device moves.
        r.Raw("POST", "/scooter_gps", q => { Follow(q.S, q.UserOrNull, q.Body); return new { }; });

        // ---------- scooter commands ----------
        r.Api("POST", "scooters/execute_commands.json", q =>
        {
            var (s, u) = (q.S, q.U);
            var sc = s.Get(q.BI("scooterId"));
            if (sc?.IsScooter != true) return new { executedCommand = false, error = "scooter_not_found" };
            var mine = u.Ride?.ScooterId == sc.Id;
            foreach (var c in q.Body?["scooterCommands"] as JsonArray ?? [])
            {
                var data = c?["data"];
                switch (Str(c?["commandName"])?.ToLowerInvariant())
                {
                    case "turnon" or "poweron" or "turnoff" or "poweroff" or "resethardware" when !mine:
                        return new { executedCommand = false, error = "scooter_not_in_ride" };
                    case "turnon" or "poweron":
                        sc.Ignition = "poweredOn";
                        break;
                    case "turnoff" or "poweroff" or "resethardware":
                        sc.Ignition = "poweredOff";
                        break;
                    case "trackecometricsevent":
                        Follow(s, u, data?["location"]);
                        s.Record(new JsonObject { ["call"] = "ecometrics", ["clientId"] = u.ClientId, ["scooterId"] = sc.Id, ["data"] = data?.DeepClone() });
                        // A Bluetooth scooter reports its ignition changes this way.
                        if (mine && Str(data?["value"]) == "success" && Str(data?["name"]) is { } n)
                            sc.Ignition = n == "turnOnScooter" ? "poweredOn" : n.StartsWith("turnOff") ? "poweredOff" : sc.Ignition;
                        break;
                    case "updatecoordinates":
                        Follow(s, u, data?["location"] ?? data);
                        break;
                    default:
                        return new { executedCommand = false, error = "unknown_command" };
                }
            }
            return new { executedCommand = true, scooterStatus = s.F(sc) };
        });

        r.Api("POST", "scooters/get_remote_diagnosis.json", q =>
        {
            _ = q.U;
            var sc = q.S.Get(q.BI("scooterId"));
            return sc?.IsScooter == true ? q.S.F(sc) : throw new ApiError(404, "No encontramos ese scooter.");
        });
    }
}
