// Stand-in for the Zalraria app backend and the third-party services it calls: the in-memory state, loaded from
// seed.json, and the JSON shapes the app reads (map features, users, rides, bookings).
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using static Zalraria.Server.Json;

namespace Zalraria.Server;

/// <summary>A station (charging_station / virtual_station), a zone (free_float_polygon) or a scooter.</summary>
public class Feature
{
    public int Id, Docks, Number, Power, Range;
    public int? Parent;
    public string Type, Name, Code, Address, Description, Hours, Dataset, Ignition = "poweredOff", Telematics = "na";
    public double Lat, Lng;
    public double[][] Ring;
    public bool Open = true, Charging, LegCover;
    public List<Spot> Spots;
    public DateTime Changed = DateTime.Now;
    [JsonIgnore] public string Holder;   // clientId of the user who booked or rides it
    [JsonIgnore] public bool InRide;
    public bool IsStation => Type is "charging_station" or "virtual_station";
    public bool IsZone => Type == "free_float_polygon";
    public bool IsScooter => Type == "scooter";
}
public class Spot { public double Lat, Lng; public string Location; }
public class Street { public string Name; public double Lat, Lng; }
public class Plan
{
    public int Id, BookingLimit, FirstBlockDuration, NormalBlockDuration;
    public string Name;
    public double RegistrationFee, MonthlyPayment, BookingFee, Annuity, Overnight, AllDay, FirstBlockPrice, NormalBlockPrice, RushHourMultiplier;
}
public class Promo { public string Code; public int Amount; public DateTime Expires; }
public class Bin { public string Type, Issuer, Country, CountryCode; }
public class Reward { public int Id, Threshold; public string Category, Name, Icon, TextLocked, TextUnlocked; }
public class TrainingEvent { public int Id, InDays, TotalSpots, ReservedSpots; public string Time, Instructor; public JsonObject Venue; }
public class Card { public string Id, Token, Fingerprint, Brand, Type, Last4, First6; public int Month, Year; public bool Default; }
public class Eco { public DateTime Date; public string Concept; public int Amount; }
public class Booking { public int Id, ScooterId, StationId; public DateTime From; }
public class Ride
{
    public int Id, ScooterId, FromId, ToId, Rating;
    public string ClientId, EndAddress, PaymentName;
    public DateTime Start;
    public DateTime? Finish;
    public double StartLat, StartLng, EndLat, EndLng, Distance, Fare;
    public List<(string, double)> Parts = [];
    public JsonNode Incidents;
}
/// <summary>A seeded past ride of a seeded user, begun at noon, DaysAgo days back (outside the rush hours).</summary>
public class PastRide { public int Scooter, From, To, DaysAgo, Minutes, Rating; public double EndLat, EndLng; }
public class User
{
    public string ClientId, FirstName, LastName, Email, Password, CountryCode = "52", Phone, Sex, Birthdate, InviteCode, PendingCharge;
    public int MembershipId = 1, Ecocash, InvitedCount, TrainingEventId;
    public bool NumberVerified, TourCompleted, License, Selfie, Agreed = true, AskedReview, DuploPopupSeen;
    public DateTime Joined = DateTime.Now;
    public Dictionary<string, string> Contact = [], Invoice = [];
    public List<JsonObject> CardNumbers = [];
    public List<PastRide> PastRides = [];
    [JsonIgnore] public List<Card> Cards = [];
    [JsonIgnore] public List<Eco> History = [];
    [JsonIgnore] public HashSet<string> Redeemed = [];
    [JsonIgnore] public HashSet<int> RewardsSent = [];
    [JsonIgnore] public Booking Booking;
    [JsonIgnore] public Ride Ride;
    [JsonIgnore] public (string Code, DateTime At)? PhoneCode;
    [JsonIgnore] public (string Oxxo, double Amount, DateTime Expires)? Oxxo;
}

public class SeedData
{
    public JsonObject AppSettings, OnboardingSteps, Topics, Popups;
    public JsonArray SignupSteps;
    public Dictionary<string, string> LatestAppVersion = [];
    public string RewardsVersion;
    public bool FeatureCameraViewEnabledUser;
    public Dictionary<string, double> PerKm = [];
    public int InviteAmount, SmsCodeMinutes = 10;
    public int[][] RushHours = [];
    public List<Plan> Memberships = [];
    public List<Promo> PromoCodes = [];
    public Dictionary<string, Bin> Bins = [];
    public List<Feature> Features = [];
    public List<Street> Streets = [];
    public List<TrainingEvent> Events = [];
    public List<Reward> Rewards = [];
    public List<User> Users = [];
}

/// <summary>The server's whole state. Handlers run under lock(this); so do the helpers below meant for tests.</summary>
public class ServerState
{
    public SeedData Seed;
    public List<Feature> Features => Seed.Features;
    public List<User> Users => Seed.Users;
    public List<Ride> Rides = [];
    public Dictionary<string, string> Tokens = [];          // token -> clientId
    public Dictionary<string, Card> SpreedlyCards = [];     // Spreedly payment-method token -> card
    public List<JsonNode> Recorded = [];                    // fire-and-forget calls (push events, ecometrics, Raygun, ...), last 500
    int _next = 5000;

    public static ServerState Load(string path)
    {
        var opts = new JsonSerializerOptions(Json.Options) { PropertyNameCaseInsensitive = true };
        var s = new ServerState { Seed = JsonSerializer.Deserialize<SeedData>(File.ReadAllText(path), opts) };
        foreach (var u in s.Users)
        {
            foreach (var c in u.CardNumbers)
            {
                var card = s.Tokenize(Digits((string)c["number"]), (int)c["month"], (int)c["year"]);
                card.Default = u.Cards.Count == 0;
                u.Cards.Add(card);
            }
            if (u.Ecocash > 0) u.History.Add(new Eco { Date = u.Joined, Concept = "Saldo de bienvenida", Amount = u.Ecocash });
            foreach (var p in u.PastRides)
            {
                var r = new Ride { Id = s.NextId(), ClientId = u.ClientId, ScooterId = p.Scooter, FromId = p.From, ToId = p.To, Rating = p.Rating,
                    Start = DateTime.Today.AddDays(-p.DaysAgo).AddHours(12), StartLat = s.Get(p.From).Lat, StartLng = s.Get(p.From).Lng, EndLat = p.EndLat, EndLng = p.EndLng };
                r.Finish = r.Start.AddMinutes(p.Minutes);
                s.Close(u, r, false);
                s.Rides.Add(r);
            }
        }
        return s;
    }

    public static readonly string[] InvoiceKeys = ["name", "rfc", "address", "int", "address2", "city", "state", "zipCode"];
    public int NextId() => ++_next;
    public object Record(JsonObject n) { Recorded.Add(n); if (Recorded.Count > 500) Recorded.RemoveAt(0); return new { }; }
    public Feature Get(int? id) => Features.FirstOrDefault(f => f.Id == id);
    public User ById(string id) => Users.FirstOrDefault(u => u.ClientId == id);
    public User ByToken(string t) => t != null && Tokens.TryGetValue(t, out var id) ? ById(id) : null;
    public User ByPhone(string cc, string num) => Users.FirstOrDefault(u => u.CountryCode == cc && u.Phone == num);
    public User ByEmail(string e) => Users.FirstOrDefault(u => u.Email != null && string.Equals(u.Email, e?.Trim(), StringComparison.OrdinalIgnoreCase));
    public Plan Plan(User u) => Seed.Memberships.FirstOrDefault(m => m.Id == u.MembershipId) ?? Seed.Memberships[0];
    public IEnumerable<Ride> Done(User u) => Rides.Where(r => r.ClientId == u.ClientId && r.Finish != null);

    public string Issue(User u)
    {
        var t = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
        Tokens[t] = u.ClientId;
        return t;
    }

    public User NewUser(string cc, string phone)
    {
        var u = new User { ClientId = (Users.Select(x => int.TryParse(x.ClientId, out var i) ? i : 0).DefaultIfEmpty(1000).Max() + 1).ToString(), CountryCode = cc, Phone = phone };
        Users.Add(u);
        return u;
    }

    /// <summary>"Sends" a 4-digit SMS code by printing it on the console.</summary>
    public void SendSms(User u)
    {
        var code = RandomNumberGenerator.GetInt32(0, 10000).ToString("D4");
        u.PhoneCode = (code, DateTime.Now);
        Console.WriteLine($"SMS a +{u.CountryCode} {u.Phone}: código {code}");
    }

    /// <summary>Checks a code sent by SMS; null when right (the code is then used up), else the message to show.</summary>
    public string CheckSms(User u, string code)
    {
        if (u?.PhoneCode == null) return "Primero solicita tu código de verificación.";
        if (DateTime.Now - u.PhoneCode.Value.At > TimeSpan.FromMinutes(Seed.SmsCodeMinutes)) return "El código expiró. Solicita uno nuevo.";
        if (u.PhoneCode.Value.Code != code?.Trim()) return "El código que ingresaste no es correcto.";
        u.PhoneCode = null;
        return null;
    }

    // ---------- tests ----------
    /// <summary>The SMS code last sent to a number ("5512345678" or "+52 5512345678") and not used yet, or null.</summary>
    public string LastSmsCode(string number) { lock (this) return Users.FirstOrDefault(u => (u.CountryCode + u.Phone).EndsWith(Digits(number)))?.PhoneCode?.Code; }
    /// <summary>Makes booking and ride start answer 402 with this message until the user approves it (null clears).</summary>
    public void SetPendingCharge(string clientId, string message) { lock (this) ById(clientId).PendingCharge = message; }
    public string Ignition(int scooterId) { lock (this) return Get(scooterId)?.Ignition; }

    // ---------- cards (Spreedly tokenisation) ----------
    public static string BrandOf(string n) =>
        n.StartsWith('4') ? "visa" :
        n.Length >= 2 && (n[..2] is "34" or "37") ? "american_express" :
        n.Length >= 4 && (int.Parse(n[..2]) is >= 51 and <= 55 || int.Parse(n[..4]) is >= 2221 and <= 2720) ? "master" : null;

    public static bool Luhn(string n) =>
        n.Length is >= 12 and <= 19 && n.Reverse().Select((ch, i) => (ch - '0') * (i % 2 == 1 ? 2 : 1)).Sum(d => d > 9 ? d - 9 : d) % 10 == 0;

    /// <summary>
    /// Only Visa, American Express and Mastercard numbers get a brand here, and any other number
    /// gets a null Brand, whereas Spreedly also recognises brands such as Discover and JCB.
    /// </summary>
    public Card Tokenize(string number, int month, int year)
    {
        var card = new Card
        {
            Id = NextId().ToString(), Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(13)), Month = month, Year = year,
            Fingerprint = Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(number)))[..40].ToLowerInvariant(),
            Brand = BrandOf(number) switch { "visa" => "VISA", "master" => "MASTER", "american_express" => "AMERICAN_EXPRESS", var b => b?.ToUpperInvariant() },
            Type = Seed.Bins.TryGetValue(number[..6], out var bin) && bin.Type != null ? bin.Type : "CREDIT",
            Last4 = number[^4..], First6 = number[..6],
        };
        SpreedlyCards[card.Token] = card;
        return card;
    }

    /// <summary>Adds a tokenised card to the user; the message when refused.</summary>
    public string AddCard(User u, string token)
    {
        if (token == null || !SpreedlyCards.TryGetValue(token, out var c)) return "No pudimos validar tu tarjeta. Vuelve a capturarla.";
        if (u.Cards.Any(x => x.Fingerprint == c.Fingerprint)) return "Esta tarjeta ya está registrada en tu cuenta.";
        var card = new Card { Id = NextId().ToString(), Token = c.Token, Fingerprint = c.Fingerprint, Brand = c.Brand, Type = c.Type, Last4 = c.Last4, First6 = c.First6, Month = c.Month, Year = c.Year, Default = u.Cards.Count == 0 };
        u.Cards.Add(card);
        return null;
    }

    // ---------- sign-up ----------
    public bool StepDone(User u, string tag) => tag switch
    {
        "datos" => u.FirstName != null,
        "actualizar_perfil" => u.Birthdate != null,
        "agregar_ids" => u.License && u.Selfie,
        "forma_pago" => u.Cards.Count > 0 || u.Oxxo != null,
        "induccion_virtual" => u.TrainingEventId != 0,
        _ => true,
    };

    public string Status(User u) =>
        u == null ? "REGISTER_NEW" :
        u.FirstName == null ? "REGISTER_BASIC" :
        Seed.SignupSteps.All(st => !(bool)st["required"] || StepDone(u, (string)st["tag"])) ? "REGISTER_COMPLETED" : "REGISTER_INCOMPLETE";

    public JsonArray Steps(User u) => new(Seed.SignupSteps.Select(st => { var n = st.DeepClone(); n["completed"] = StepDone(u, (string)st["tag"]); return n; }).ToArray());

    // ---------- bookings, rides, fares ----------
    public void ExpireBookings()
    {
        foreach (var u in Users.Where(u => u.Booking != null && DateTime.Now - u.Booking.From > TimeSpan.FromMinutes(Plan(u).BookingLimit)))
            Release(u);
    }

    public void Release(User u)
    {
        var sc = Get(u.Booking.ScooterId);
        if (sc.Holder == u.ClientId) sc.Holder = null;
        u.Booking = null;
    }

    public int Occupied(Feature st) => Features.Count(f => f.IsScooter && f.Parent == st.Id && !f.InRide);
    public bool Full(Feature st) => st.Type == "charging_station" && st.Docks > 0 && Occupied(st) >= st.Docks;

    /// <summary>Fills distance, fare (blocks of the user's plan, rush hour, ecocash used first), address and payment name.</summary>
    public void Close(User u, Ride r, bool useEcocash)
    {
        var m = Plan(u);
        r.Distance = Math.Round(Geo.Meters(r.StartLat, r.StartLng, r.EndLat, r.EndLng) / 1000, 2);
        r.EndAddress ??= Address(r.EndLat, r.EndLng) ?? Get(r.ToId)?.Address;
        var minutes = Math.Max(1, Math.Ceiling((r.Finish.Value - r.Start).TotalMinutes));
        r.Parts.Add(($"Primeros {m.FirstBlockDuration} min", m.FirstBlockPrice));
        var blocks = (int)Math.Ceiling(Math.Max(0, minutes - m.FirstBlockDuration) / Math.Max(1, m.NormalBlockDuration));
        if (blocks > 0) r.Parts.Add(($"{blocks} x {m.NormalBlockDuration} min adicionales", blocks * m.NormalBlockPrice));
        var subtotal = r.Parts.Sum(p => p.Item2);
        if (m.RushHourMultiplier > 1 && Seed.RushHours.Any(h => r.Start.Hour >= h[0] && r.Start.Hour < h[1]))
            r.Parts.Add(($"Hora pico x{m.RushHourMultiplier}", Math.Round(subtotal * (m.RushHourMultiplier - 1), 2)));
        var total = r.Parts.Sum(p => p.Item2);
        var eco = useEcocash ? Math.Min(u.Ecocash, (int)Math.Floor(total)) : 0;
        if (eco > 0)
        {
            r.Parts.Add(("Ecocash", -eco));
            u.Ecocash -= eco;
            u.History.Add(new Eco { Date = DateTime.Now, Concept = $"Viaje #{r.Id}", Amount = -eco });
        }
        r.Fare = Math.Round(total - eco, 2);
        var card = u.Cards.FirstOrDefault(c => c.Default);
        r.PaymentName = r.Fare == 0 && eco > 0 ? "Ecocash" : card != null ? $"{card.Brand} **** {card.Last4}" : u.Oxxo != null ? "Saldo Oxxo Pay" : "Sin método de pago";
    }

    /// <summary>Street address near a point: the nearest seeded street within 1.5 km, numbered by the distance to it.</summary>
    public (string Street, string Number)? Place(double lat, double lng)
    {
        var st = Seed.Streets.OrderBy(x => Geo.Meters(lat, lng, x.Lat, x.Lng)).FirstOrDefault();
        var d = st == null ? double.MaxValue : Geo.Meters(lat, lng, st.Lat, st.Lng);
        return d > 1500 ? null : (st.Name, (1 + (int)(d / 8)).ToString());
    }

    public string Address(double lat, double lng) => Place(lat, lng) is { } p ? $"{p.Street} {p.Number}" : null;

    // ---------- rewards ----------
    public (double co2, double time, double money, double rides) Totals(User u)
    {
        var km = Done(u).Sum(r => r.Distance);
        double K(string k) => Seed.PerKm.GetValueOrDefault(k);
        return (Math.Round(km * K("co2"), 2), Math.Round(km * K("minutes"), 0), Math.Round(km * K("money"), 2), Done(u).Count());
    }

    public IEnumerable<int> Unlocked(User u)
    {
        var t = Totals(u);
        return Seed.Rewards.Where(r => r.Threshold <= r.Category switch { "co2" => t.co2, "dinero" => t.money, "tiempo" => t.time, _ => t.rides }).Select(r => r.Id);
    }

    // ---------- JSON shapes the app reads ----------
    public object F(Feature f, double? distance = null, string address = null)
    {
        var p = new Dictionary<string, object> { ["id"] = f.Id, ["code"] = f.Code, ["name"] = f.Name, ["address"] = address ?? f.Address, ["description"] = f.Description };
        if (f.IsStation)
        {
            var occ = Occupied(f);
            p["open"] = f.Open; p["full"] = Full(f); p["occupied_docks"] = occ; p["empty_docks"] = Math.Max(0, f.Docks - occ);
            p["today_hours"] = f.Hours; p["charging_enabled"] = f.Charging; p["parent_feature_id"] = f.Parent;
        }
        else if (f.IsZone)
            p["geodata"] = new Dictionary<string, object> { ["dataset_public_id"] = f.Dataset, ["last_updated"] = D(f.Changed), ["unified_polygon"] = f.Dataset != null };
        else
        {
            p["parent_feature_id"] = f.Parent; p["number"] = f.Number; p["power"] = f.Power; p["range"] = f.Range; p["ignition"] = f.Ignition;
            p["telematics"] = f.Telematics; p["leg_cover"] = f.LegCover; p["charging_enabled"] = f.Charging;
        }
        if (distance != null) p["distance"] = (int)Math.Round(distance.Value);
        var type = f.IsScooter ? (Get(f.Parent)?.IsZone == true ? "free_float" : "parked") : f.Type;
        return new Dictionary<string, object>
        {
            ["type"] = type,
            // A zone goes out as its own point too: the app takes its outline and spots from its Mapbox dataset.
            ["geometry"] = new { coordinates = new[] { f.Lat, f.Lng } },
            ["properties"] = p,
        };
    }

    public object BookingJson(Booking b) => new { id = b.Id, scooter = F(Get(b.ScooterId)), fromStation = F(Get(b.StationId)), fromDate = D(b.From) };

    public object RideJson(Ride r)
    {
        var to = Get(r.ToId);
        var from = Get(r.FromId);
        return new
        {
            id = r.Id, scooter = F(Get(r.ScooterId)), distance = r.Distance, fromStation = F(from, null, from.IsZone ? Address(r.StartLat, r.StartLng) : null),
            toDestination = to == null ? null : F(to, null, to.IsZone ? r.EndAddress : null),
            startDate = D(r.Start), finishDate = D(r.Finish), rating = r.Rating, totalFare = r.Fare,
            brokenDownFare = r.Parts.Select(p => new { conceptName = p.Item1, conceptAmount = p.Item2 }), paymentMethodName = r.PaymentName,
            mapUri = FormattableString.Invariant($"https://api.mapbox.com/styles/v1/mapbox/streets-v11/static/pin-s-a({r.StartLng},{r.StartLat}),pin-s-b({r.EndLng},{r.EndLat})/auto/600x300"),
        };
    }

    public object RewardValues(User u) { var t = Totals(u); return new { t.co2, t.time, t.money, t.rides }; }

    public object Settings(User u) => new
    {
        numberVerified = u.NumberVerified, tourCompleted = u.TourCompleted, tourOnRideCompleted = Done(u).Any(), canUseDuplo = true,
        countDuploRides = Math.Min(3, Done(u).Count(r => Get(r.ScooterId)?.Telematics == "niu")), showDuploPopup = !u.DuploPopupSeen,
        askedToReviewOnAppStore = u.AskedReview, updateRewards = Seed.RewardsVersion,
        rewardsCategoryValue = RewardValues(u), featureCameraViewEnabledUser = Seed.FeatureCameraViewEnabledUser,
    };

    public object PersonalData(User u) => new { firstName = u.FirstName, lastName = u.LastName, email = u.Email, sex = u.Sex, birthdate = u.Birthdate, mobileNumber = u.Phone, countryCode = u.CountryCode, inviteCode = u.InviteCode };

    public object SignupData(User u, string step, string token) => new
    {
        step, tokenAuth = token, signupSteps = Steps(u),
        mobileValidationData = new { mobileNumber = u.Phone, countryCode = u.CountryCode, status = Status(u) },
        personalData = PersonalData(u),
        paymentMethod = u.Oxxo is { } o ? new { type = "oxxopay", oxxoPay = new { amount = o.Amount, reference = o.Oxxo, expirationDate = D(o.Expires), balance = 0 } } : null,
        profileInfo = new
        {
            clientId = u.ClientId, mobileNumber = u.Phone, personalData = PersonalData(u),
            urgentNeedContact = new { fullName = u.Contact.GetValueOrDefault("name"), countryCode = u.CountryCode, phoneNumber = u.Contact.GetValueOrDefault("phone") },
            identificationInfo = new { idsValidated = u.License && u.Selfie },
            membership = Plan(u), rewardsCategoryValue = RewardValues(u), userSettings = Settings(u),
        },
    };

    public object UserJson(User u) => new
    {
        clientId = u.ClientId, firstName = u.FirstName, lastName = u.LastName, email = u.Email, agreedWithLegalAgreement = u.Agreed,
        profile = Profile(u),
    };

    public object Profile(User u)
    {
        var renewal = u.Joined;
        while (renewal <= DateTime.Now) renewal = renewal.AddMonths(1);
        return new
        {
            birthday = u.Birthdate == null ? null : u.Birthdate + "T00:00:00", ecocashBalance = u.Ecocash,
            ecocashHistory = u.History.Select(e => new { startDate = D(e.Date), concept = e.Concept, amount = e.Amount }),
            emergencyContact = new { name = u.Contact.GetValueOrDefault("name") ?? "", phone = u.Contact.GetValueOrDefault("phone") ?? "" },
            sex = u.Sex, inviteCode = u.InviteCode, inviteCodeCount = u.InvitedCount,
            invoiceData = InvoiceKeys.ToDictionary(k => k, k => u.Invoice.GetValueOrDefault(k) ?? ""),
            joinedDate = D(u.Joined), membership = Plan(u), numberVerified = u.NumberVerified, paymentCycle = "Monthly",
            paymentMethods = u.Cards.Select(k => new
            {
                isDefault = k.Default, type = k.Type == "DEBIT" ? "DebitCard" : "CreditCard",
                properties = new
                {
                    id = k.Id, brand = k.Brand switch { "MASTER" => "MasterCard", "AMERICAN_EXPRESS" => "AmEx", _ => "Visa" }, lastFourDigits = k.Last4,
                    expirationMonth = k.Month.ToString("D2"), expirationYear = k.Year.ToString(), deviceFingerprint = k.Fingerprint, token = k.Token,
                },
            }),
            callingCode = u.CountryCode, phone = u.Phone, renewalDate = D(renewal),
            rideHistory = Done(u).OrderByDescending(r => r.Start).Select(RideJson), paypalEnabled = false,
        };
    }
}
