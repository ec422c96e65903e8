// Stand-in for the third-party services the app calls: Spreedly (card tokenisation), Neutrino (BIN lookup),
// Mapbox (dataset features, reverse geocoding), Google Maps (directions, distance matrix), Raygun (crash
// reports) and the JSON files on Google Cloud Storage (rewards, push topics, popups).
using System.Globalization;
using System.Text.Json.Nodes;
using static Zalraria.Server.Json;

namespace Zalraria.Server;

public static class ThirdPartyApi
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>"lat,lng" as [lat, lng], or null.</summary>
    static double[] Point(string s)
    {
        var p = (s ?? "").Split(',');
        return p.Length == 2 && double.TryParse(p[0], NumberStyles.Float, Inv, out var a) && double.TryParse(p[1], NumberStyles.Float, Inv, out var b) ? [a, b] : null;
    }

    static object LatLng(double[] p) => new { lat = p[0], lng = p[1] };
    static object Dist(double m) => new { text = m >= 1000 ? (m / 1000).ToString("0.0 km", Inv) : m.ToString("0 m", Inv), value = (int)Math.Round(m) };
    /// <summary>
    /// Durations come from one fixed speed per travel mode over the given distance, unlike Google,
    /// which estimates them from the actual roads.
    /// </summary>
    static object Dur(double m, string mode) { var s = m / (mode switch { "driving" => 8.3, "bicycling" => 4.2, _ => 1.4 }); return new { text = Math.Max(1, Math.Round(s / 60)) + " min", value = (int)s }; }

    public static void Map(Routes r)
    {
        // Spreedly: tokenises a card after the Luhn, expiry and CVV checks.
        r.Raw("POST", "/v1/payment_methods.json", q =>
        {
            const string cc = "payment_method.credit_card.";
            var num = Digits(q.B(cc + "number"));
            var (month, year, cvv) = (q.BI(cc + "month"), q.BI(cc + "year"), Digits(q.B(cc + "verification_value")));
            if (year is > 0 and < 100) year += 2000;
            var brand = ServerState.BrandOf(num);
            var errors = new List<(string, string)>();
            if (!ServerState.Luhn(num)) errors.Add(("number", "El número de tarjeta no es válido."));
            if (month is < 1 or > 12) errors.Add(("month", "El mes de vencimiento no es válido."));
            else if (year * 12 + month < DateTime.Today.Year * 12 + DateTime.Today.Month) errors.Add(("year", "La tarjeta está vencida."));
            if (cvv.Length != (brand == "american_express" ? 4 : 3)) errors.Add(("verification_value", "El código de seguridad no es válido."));
            if (errors.Count > 0)
                throw new ApiError(422, errors[0].Item2, new
                {
                    errors = errors.Select(e => new { attribute = e.Item1, key = "errors.invalid", message = e.Item2 }),
                    transaction = new { succeeded = false, state = "gateway_processing_failed", message = errors[0].Item2 },
                });
            var card = q.S.Tokenize(num, month, year);
            return Results.Json(new
            {
                transaction = new
                {
                    token = Guid.NewGuid().ToString("N")[..26], succeeded = true, state = "succeeded", message = "Succeeded!",
                    payment_method = new
                    {
                        token = card.Token, fingerprint = card.Fingerprint, month, year, last_four_digits = card.Last4, first_six_digits = card.First6,
                        card_type = brand, payment_method_type = "credit_card", first_name = q.B(cc + "first_name"), last_name = q.B(cc + "last_name"),
                    },
                },
            }, Json.Options, statusCode: 201);
        });

        // Neutrino: brand from the BIN's ranges, type and issuer from the seed's BIN table (else CREDIT).
        r.Raw("GET", "/bin-lookup", q =>
        {
            var bin = Digits(q.Q("bin-number"));
            var brand = bin.Length >= 6 ? ServerState.BrandOf(bin) : null;
            // A recognised BIN that is not in the seed's table still comes back as CREDIT with an
            // empty issuer and country, and card-category is always CLASSIC, unlike Neutrino,
            // which reports these from its BIN database.
            var info = brand == null ? null : q.S.Seed.Bins.GetValueOrDefault(bin[..6]) ?? new Bin { Type = "CREDIT" };
            return new Dictionary<string, object>
            {
                ["valid"] = brand != null, ["card-brand"] = brand switch { "visa" => "VISA", "master" => "MASTERCARD", "american_express" => "AMERICAN EXPRESS", _ => "" },
                ["card-type"] = info?.Type ?? "", ["card-category"] = brand == null ? "" : "CLASSIC", ["country"] = info?.Country ?? "",
                ["country-code"] = info?.CountryCode ?? "", ["issuer"] = info?.Issuer ?? "",
            };
        });

        // Mapbox: a zone's dataset (its polygon, then its parking spots), coordinates as [lng, lat].
        r.Raw("GET", "/datasets/v1/{owner}/{dataset}/features", q =>
        {
            // Only the dataset id is matched and the owner segment is ignored, whereas Mapbox
            // looks datasets up under their owner's account.
            var ds = (string)q.Ctx.Request.RouteValues["dataset"];
            var z = q.S.Features.FirstOrDefault(f => f.IsZone && f.Dataset == ds) ?? throw new ApiError(404, "Not Found", new { message = "Not Found" });
            var zone = new { type = "Feature", properties = new { type = "zone", title = z.Name, nombre_zona = z.Name, location = (string)null },
                geometry = new { type = "Polygon", coordinates = (object)new[] { z.Ring.Select(p => new[] { p[1], p[0] }) } } };
            return new
            {
                type = "FeatureCollection",
                features = (z.Spots ?? []).Select(sp => new { type = "Feature", properties = new { type = "spot", title = sp.Location, nombre_zona = z.Name, location = sp.Location },
                    geometry = new { type = "Point", coordinates = (object)new[] { sp.Lng, sp.Lat } } }).Prepend(zone),
            };
        });

        // Mapbox reverse geocoding of "lng,lat.json" (a comma decimal separator, from the app's current culture, gives four parts).
        r.Raw("GET", "/geocoding/v5/{mode}/{*query}", q =>
        {
            var parts = ((string)q.Ctx.Request.RouteValues["query"]).Replace(".json", "").Split(',');
            if (parts.Length == 4) parts = [parts[0] + "." + parts[1], parts[2] + "." + parts[3]];
            var pt = parts.Length == 2 ? Point(parts[1] + "," + parts[0]) : null;
            if (pt == null) throw new ApiError(422, "Invalid query", new { message = "Invalid coordinates" });
            var place = q.S.Place(pt[0], pt[1]);
            return new
            {
                type = "FeatureCollection", query = new[] { pt[1], pt[0] },
                features = place is { } p ? new[] { new { id = "address." + Math.Abs((p.Street + p.Number).GetHashCode()), text = p.Street, address = p.Number,
                    place_name = $"{p.Street} {p.Number}, Centro, Ciudad de México", center = new[] { pt[1], pt[0] } } } : [],
                attribution = "",
            };
        });

        // Google Directions: a route along the street grid (east-west, then north-south), its bounds and encoded polyline.
        r.Raw("GET", "/maps/api/directions/json", q =>
        {
            double[] o = Point(q.Q("origin")), d = Point(q.Q("destination"));
            if (o == null || d == null) return new { status = "INVALID_REQUEST", routes = Array.Empty<object>() };
            List<double[]> pts = [o, [o[0], d[1]], d];
            var m = Geo.Meters(o[0], o[1], o[0], d[1]) + Geo.Meters(o[0], d[1], d[0], d[1]);
            return new
            {
                status = "OK",
                routes = new[]
                {
                    new
                    {
                        bounds = new { northeast = LatLng([pts.Max(p => p[0]), pts.Max(p => p[1])]), southwest = LatLng([pts.Min(p => p[0]), pts.Min(p => p[1])]) },
                        overview_polyline = new { points = Geo.Encode(pts) },
                        legs = new[] { new { distance = Dist(m), duration = Dur(m, q.Q("mode")), start_location = LatLng(o), end_location = LatLng(d),
                            start_address = q.S.Address(o[0], o[1]) ?? "", end_address = q.S.Address(d[0], d[1]) ?? "" } },
                    },
                },
            };
        });

        // Google Distance Matrix: straight-line (haversine) distances, durations at the mode's speed.
        r.Raw("GET", "/maps/api/distancematrix/json", q =>
        {
            var origins = (q.Q("origins") ?? "").Split('|').Select(Point).ToList();
            var dests = (q.Q("destinations") ?? "").Split('|').Select(Point).ToList();
            if (origins.Contains(null) || dests.Contains(null)) return new { status = "INVALID_REQUEST", rows = Array.Empty<object>() };
            return new
            {
                status = "OK", origin_addresses = origins.Select(p => q.S.Address(p[0], p[1]) ?? ""), destination_addresses = dests.Select(p => q.S.Address(p[0], p[1]) ?? ""),
                rows = origins.Select(o => new { elements = dests.Select(d => Geo.Meters(o[0], o[1], d[0], d[1])).Select(m => new { status = "OK", distance = Dist(m), duration = Dur(m, q.Q("mode")) }) }),
            };
        });

        // Raygun: reports are kept, not read.
        foreach (var path in new[] { "/entries", "/events" })
            r.Raw("POST", path, q =>
            {
                // The API key is recorded but never checked, so every report gets 202, unlike
                // Raygun, which refuses an unknown key.
                q.S.Record(new JsonObject { ["call"] = "raygun" + path, ["apiKey"] = q.Ctx.Request.Headers["X-ApiKey"].ToString(), ["body"] = q.Body?.DeepClone() });
                return Results.StatusCode(202);
            });

        // Google Cloud Storage files.
        r.Raw("GET", "/biblioteca-multimedia/rewards/rewards.json", q => q.S.Seed.Rewards.Select(x => new { x.Id, x.Category, x.Name, x.Icon, x.TextLocked, x.TextUnlocked }));
        r.Raw("GET", "/zalraria_app/firebase/Topics2.json", q => q.S.Seed.Topics);
        r.Raw("GET", "/zalraria_app/popups/master.json", q => q.S.Seed.Popups);
    }
}
