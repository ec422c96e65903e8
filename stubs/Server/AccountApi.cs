// Stand-in for the Zalraria app backend: sign-up and sign-in (phone + SMS code, e-mail), profile, settings,
// payment methods, promo codes, rewards, training events and the calls the app only reports to.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using static Zalraria.Server.Json;

namespace Zalraria.Server;

public static class AccountApi
{
    static object Ok(object signupData) => new { success = true, signupData };
    static object No(string message) => new { success = false, errorMessage = message };
    static ApiError Bad(string message) => new(400, message);

    /// <summary>The user by token, else (API-key calls) by the clientId the call carries; 401 when none.</summary>
    static User UserOf(Req r) => r.UserOrNull ?? r.S.ById(r.B("clientId") ?? r.Q("clientId")) ?? r.U;

    static DateTime? Day(string s) => DateTime.TryParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    static int Age(DateTime b) { var n = DateTime.Today; var a = n.Year - b.Year; return b > n.AddYears(-a) ? a - 1 : a; }
    static bool Image(string b64) { try { return Convert.FromBase64String(b64 ?? "").Length > 0; } catch (FormatException) { return false; } }

    static void Named(User u, string first, string last, string email, string sex, ServerState s)
    {
        if (string.IsNullOrWhiteSpace(first) || string.IsNullOrWhiteSpace(last)) throw Bad("Debes ingresar tu nombre y apellidos.");
        email = email?.Trim();
        if (email == null || !System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) throw Bad("El correo electrónico no es válido.");
        if (s.ByEmail(email) is { } other && other != u) throw Bad("Ya existe una cuenta con ese correo electrónico.");
        if (u.FirstName == null) u.Joined = DateTime.Now;
        (u.FirstName, u.LastName, u.Email, u.Sex) = (first.Trim(), last.Trim(), email, sex ?? u.Sex);
        u.InviteCode ??= new string(u.FirstName.ToUpperInvariant().Where(char.IsAsciiLetterUpper).Take(4).DefaultIfEmpty('Z').ToArray()) + RandomNumberGenerator.GetInt32(100, 1000);
    }

    static string SetId(User u, string doc)
    {
        if (doc is "driver_license" or "license") u.License = true;
        else if (doc is "proof_of_life" or "selfie") u.Selfie = true;
        else return "Tipo de documento desconocido.";
        return null;
    }

    /// <summary>A create_account step after "datos"; the message when refused.</summary>
    static string Step(Req q, User u, string step)
    {
        switch (step, q.B("paymentMethod.type"))
        {
            case ("actualizar_perfil", _):
                var b = Day(q.B("personalData.birthdate"));
                if (b == null) return "Debes ingresar tu fecha de nacimiento.";
                if (Age(b.Value) < 18) return "Debes ser mayor de edad para usar el servicio.";
                u.Birthdate = b.Value.ToString("yyyy-MM-dd");
                return null;
            case ("agregar_ids", _):
                return Image(q.B("identificationData.imageData")) ? SetId(u, q.B("identificationData.documentType")) : "No recibimos la foto. Intenta de nuevo.";
            case ("forma_pago", "creditcard"):
                return q.S.AddCard(u, q.B("paymentMethod.creditCard.token"));
            case ("forma_pago", "oxxopay"):
                var amount = q.BD("paymentMethod.oxxoPay.amount");
                if (amount <= 0) return "Ingresa un monto mayor a cero.";
                u.Oxxo = ("9300" + string.Concat(Enumerable.Range(0, 12).Select(_ => RandomNumberGenerator.GetInt32(10))), amount, DateTime.Today.AddDays(4).AddSeconds(-1));
                return null;
            default:
                return "Paso o forma de pago desconocidos.";
        }
    }

    public static void Map(Routes r)
    {
        // ---------- phone sign-up / sign-in: "sign" (status; a known number gets its code), "verify" (send the code), "auth" (check it) ----------
        r.Api("POST", "usuarios/sign.json", q =>
        {
            var (s, step) = (q.S, q.B("step"));
            var (cc, num) = (Digits(q.B("mobileValidationData.countryCode") ?? "52"), Digits(q.B("mobileValidationData.mobileNumber")));
            if (num.Length is < 8 or > 12) return No("Ingresa un número celular válido de 10 dígitos.");
            var u = s.ByPhone(cc, num);
            if (step == "auth")
            {
                if (s.CheckSms(u, q.B("mobileValidationData.verificationCode")) is { } err) return No(err);
                u.NumberVerified = true;
                return Ok(s.SignupData(u, step, s.Issue(u)));
            }
            if (step == "verify" && u == null)
            {
                if (!q.BB("mobileValidationData.acceptedTermsAndConditions")) return No("Debes aceptar los términos y condiciones.");
                u = s.NewUser(cc, num);
            }
            else if (step is not ("sign" or "verify")) return No("Paso desconocido.");
            if (u != null) s.SendSms(u);
            return Ok(new { step, mobileValidationData = new { mobileNumber = num, countryCode = cc, status = s.Status(u) } });
        });

        r.Api("POST", "clientes/create_account.json", q =>
        {
            var (s, step) = (q.S, q.B("step"));
            if (step != "datos")
            {
                var user = q.U;
                return Step(q, user, step) is { } err ? No(err) : Ok(s.SignupData(user, step, null));
            }
            var u = s.ByPhone(Digits(q.B("mobileValidationData.countryCode") ?? "52"), Digits(q.B("mobileValidationData.mobileNumber")));
            if (u?.NumberVerified != true) return No("Primero verifica tu número celular con el código que te enviamos.");
            try { Named(u, q.B("personalData.firstName"), q.B("personalData.lastName"), q.B("personalData.email"), q.B("personalData.sex"), s); }
            catch (ApiError e) { return No(e.Message); }
            return Ok(s.SignupData(u, step, s.Issue(u)));
        });

        // ---------- e-mail sign-in, sessions, versions ----------
        r.Api("POST", "usuarios/login.json", q =>
        {
            var u = q.S.ByEmail(q.B("email"));
            return u?.Password == null || u.Password != q.B("password") ? new { success = false, error = "Correo o contraseña incorrectos." }
                : new { success = true, accessToken = q.S.Issue(u), clientId = u.ClientId, userProfile = q.S.UserJson(u) };
        });

        r.Api("POST", "usuarios/token_refresh.json", q =>
        {
            var u = UserOf(q);
            return new { success = true, accessToken = q.S.Issue(u), clientId = u.ClientId };
        });

        r.Api("POST", "clientes/get_app_settings.json", q =>
        {
            var o = q.S.Seed.AppSettings.DeepClone().AsObject();
            o["activeSession"] = (q.S.ByToken(q.B("token")) ?? q.UserOrNull) != null;
            o["latestAppVersion"] = q.S.Seed.LatestAppVersion.GetValueOrDefault("stable");
            return o;
        });

        r.Api("GET", "clientes/get_latest_app_version.json", q =>
            new { version = q.S.Seed.LatestAppVersion.GetValueOrDefault(q.Q("channel") ?? "") ?? q.S.Seed.LatestAppVersion.GetValueOrDefault("stable") });

        r.Api("POST", "clientes/recover_password.json", q =>
        {
            var u = q.S.ByEmail(q.B("email"));
            if (u?.Password == null) throw new ApiError(404, "No encontramos una cuenta con ese correo.");
            // Here the e-mail is only printed to the console, where a real backend would send it.
            // The code in it is drawn at random and is not stored, so no later call can check it.
            Console.WriteLine($"Correo a {u.Email}: instrucciones para restablecer tu contraseña (código {RandomNumberGenerator.GetInt32(100000, 1000000)})");
            return new { };
        });

        // ---------- older e-mail sign-up (onboarding screens) ----------
        r.Api("POST", "clientes/sign_up.json", q =>
        {
            var s = q.S;
            var (cc, phone, birth) = (Digits(q.B("callingCode") ?? "52"), Digits(q.B("phone")), Day(q.B("birthDate")));
            if (phone.Length < 10) throw Bad("El teléfono debe contener 10 dígitos.");
            if (s.ByPhone(cc, phone)?.FirstName != null) throw Bad("Ya existe una cuenta con ese número celular.");
            if ((q.B("password") ?? "").Length < 6) throw Bad("La contraseña debe tener al menos 6 caracteres.");
            if (birth == null || Age(birth.Value) < 18) throw Bad("Para usar Zalraria debes ser mayor de edad.");
            var u = s.ByPhone(cc, phone) ?? s.NewUser(cc, phone);
            Named(u, q.B("name"), q.B("lastName"), q.B("email"), q.B("sex"), s);
            (u.Password, u.Birthdate) = (q.B("password"), birth.Value.ToString("yyyy-MM-dd"));
            return new { success = true, accessToken = s.Issue(u), clientId = u.ClientId, userProfile = s.UserJson(u) };
        });

        r.Api("GET", "clientes/get_user_onboarding_steps.json", q =>
        {
            var o = q.S.Seed.OnboardingSteps.DeepClone().AsObject();
            if (q.S.ById(q.Q("clientId")) is { } u)
                o["sequence"] = new JsonArray(o["sequence"].AsArray().Where(st => !q.S.StepDone(u, (string)st["tag"])).Select(st => st.DeepClone()).ToArray());
            return o;
        });

        r.Api("POST", "archivos/upload_user_id_photo.json", q =>
            (Image(q.B("imageData")) ? SetId(UserOf(q), q.B("imageType")) : "No recibimos la foto. Intenta de nuevo.") is { } err ? throw Bad(err) : new { });

        r.Api("GET", "membresias/get.json", q => q.S.Seed.Memberships);
        r.Api("PUT", "clientes/update_membership.json", q =>
        {
            UserOf(q).MembershipId = q.S.Seed.Memberships.FirstOrDefault(m => m.Id == q.BI("membershipId"))?.Id ?? throw Bad("Ese plan no existe.");
            return new { };
        });

        // ---------- driving classes ----------
        r.Api("GET", "eventos/get.json", q =>
        {
            _ = q.U;
            return q.S.Seed.Events.Select(e => new
            {
                id = e.Id, startTime = D(DateTime.Today.AddDays(e.InDays) + TimeSpan.Parse(e.Time, CultureInfo.InvariantCulture)),
                reservedSpots = e.ReservedSpots, totalSpots = e.TotalSpots, instructor = e.Instructor, venue = e.Venue,
            });
        });

        r.Api("POST", "clientes/register_training_action.json", q =>
        {
            var u = UserOf(q);
            var ev = q.S.Seed.Events.FirstOrDefault(e => e.Id == q.BI("eventId")) ?? throw Bad("No encontramos esa clase.");
            if (q.B("action") != "schedule" || u.TrainingEventId == ev.Id) return new { };
            if (ev.ReservedSpots >= ev.TotalSpots) throw Bad("Cupo lleno. Elige otra clase.");
            if (q.S.Seed.Events.FirstOrDefault(e => e.Id == u.TrainingEventId) is { } old) old.ReservedSpots--;
            (ev.ReservedSpots, u.TrainingEventId) = (ev.ReservedSpots + 1, ev.Id);
            return new { };
        });

        // ---------- profile and settings ----------
        r.Api("GET", "clientes/get_user_settings.json", q => q.S.Settings(q.U));
        r.Api("GET", "clientes/get_user_profile.json", q => q.S.UserJson(q.U));

        r.Api("PUT", "clientes/update_user_profile.json", q =>
        {
            var (s, u) = (q.S, q.U);
            Named(u, q.B("user.firstName"), q.B("user.lastName"), q.B("user.email"), q.B("user.profile.sex"), s);
            if (DateTimeOffset.TryParse(q.B("user.profile.birthday"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var b) && b.Year > 1900)
                u.Birthdate = Age(b.DateTime) >= 18 ? b.DateTime.ToString("yyyy-MM-dd") : throw Bad("Debes ser mayor de edad para usar el servicio.");
            foreach (var k in new[] { "name", "phone" }) u.Contact[k] = q.B("user.profile.emergencyContact." + k);
            foreach (var k in ServerState.InvoiceKeys) u.Invoice[k] = q.B("user.profile.invoiceData." + k);
            var (cc, phone) = (Digits(q.B("user.profile.callingCode") ?? u.CountryCode), Digits(q.B("user.profile.phone")));
            if (phone.Length >= 8 && phone != u.Phone)
            {
                if (s.ByPhone(cc, phone) != null) throw Bad("Ese número celular ya está registrado.");
                (u.CountryCode, u.Phone, u.NumberVerified) = (cc, phone, false);
            }
            return s.UserJson(u);
        });

        r.Api("PUT", "clientes/update_user_password.json", q =>
        {
            var (u, p) = (q.U, q.B("Password") ?? "");
            if (p != q.B("cPassword")) throw Bad("Las contraseñas no coinciden.");
            u.Password = p.Length >= 5 ? p : throw Bad("La contraseña debe tener al menos 5 caracteres.");
            return new { };
        });

        r.Api("PUT", "clientes/send_verification_code.json", q => { q.S.SendSms(q.U); return new { }; });
        r.Api("PUT", "clientes/verify_phone_number.json", q =>
        {
            var u = q.U;
            u.NumberVerified = q.S.CheckSms(u, q.B("code")) is { } err ? throw Bad(err) : true;
            return new { };
        });

        foreach (var (path, set) in new (string, Action<User>)[] { ("save_tour_completed", u => u.TourCompleted = true), ("save_show_duplo_popup", u => u.DuploPopupSeen = true),
            ("save_asked_to_review_on_app_store", u => u.AskedReview = true), ("accept_legal_agreement", u => u.Agreed = true) })
            r.Api("POST", $"clientes/{path}.json", q => { set(UserOf(q)); return new { }; });

        foreach (var path in new[] { "clientes/update_app_version", "clientes/save_firebase_token", "eventos_push_app/track_push_event" })
            r.Api("POST", path + ".json", q => q.S.Record(new JsonObject { ["call"] = path, ["clientId"] = q.UserOrNull?.ClientId, ["body"] = q.Body?.DeepClone() }));

        // ---------- payment methods ----------
        Func<Req, object> addCard = q => q.S.AddCard(UserOf(q), q.B("creditCardToken")) is { } err ? throw Bad(err) : new { };
        r.Api("POST", "clientes/add_credit_card.json", addCard);
        r.Api("PUT", "clientes/add_profile_credit_card.json", addCard);

        r.Api("PUT", "clientes/change_default_card.json", q =>
        {
            var u = q.U;
            var card = u.Cards.FirstOrDefault(c => c.Id == q.B("creditCardId")) ?? throw new ApiError(404, "No encontramos esa tarjeta.");
            u.Cards.ForEach(c => c.Default = c == card);
            return new { };
        });

        r.Api("PUT", "clientes/delete_credit_card.json", q =>
        {
            var u = q.U;
            var card = u.Cards.FirstOrDefault(c => c.Id == q.B("creditCardId")) ?? throw new ApiError(404, "No encontramos esa tarjeta.");
            if (u.Cards.Count == 1) throw Bad("Es necesario que tengas al menos un método de pago registrado.");
            if (card.Default) throw Bad("Selecciona otra tarjeta como predeterminada antes de borrar la actual.");
            u.Cards.Remove(card);
            return new { };
        });

        r.Api("POST", "pagos/approve_pending_payment.json", q =>
        {
            var u = q.U;
            if (u.PendingCharge == null) throw Bad("No tienes cobros pendientes.");
            u.PendingCharge = u.Cards.Count > 0 ? null : throw Bad("Agrega una tarjeta para pagar tu cobro pendiente.");
            return new { };
        });

        // ---------- promo codes (seeded codes, or another user's invite code: both get ecocash) and rewards ----------
        r.Api("PUT", "clientes/redeem_code.json", q =>
        {
            var (s, u) = (q.S, q.U);
            var code = (q.B("code") ?? "").Trim().ToUpperInvariant();
            var promo = s.Seed.PromoCodes.FirstOrDefault(p => p.Code.ToUpperInvariant() == code);
            var owner = s.Users.FirstOrDefault(x => x.InviteCode?.ToUpperInvariant() == code);
            if (code.Length == 0) throw Bad("Debes introducir un código para continuar.");
            if (promo == null && owner == null) throw Bad("El código no es válido.");
            if (owner == u) throw Bad("No puedes usar tu propio código de invitación.");
            if (promo?.Expires < DateTime.Now) throw Bad("Este código ya expiró.");
            if (!u.Redeemed.Add(code)) throw Bad("Ya usaste este código.");
            var amount = promo?.Amount ?? s.Seed.InviteAmount;
            foreach (var (who, concept) in new[] { (u, $"Código {code}"), (owner, $"Invitaste a {u.FirstName}") }.Where(x => x.Item1 != null))
            {
                who.Ecocash += amount;
                who.History.Add(new Eco { Date = DateTime.Now, Concept = concept, Amount = amount });
            }
            if (owner != null) owner.InvitedCount++;
            return new { msg = $"Se agregaron ${amount} de ecocash a tu cuenta." };
        });

        r.Api("GET", "clientes/get_unlocked_rewards.json", q =>
        {
            var u = q.U;
            var all = q.S.Unlocked(u).ToList();
            var answer = q.Q("forceToGetAll") == "1" ? all : all.Where(id => !u.RewardsSent.Contains(id)).ToList();
            u.RewardsSent.UnionWith(all);
            return answer;
        });
    }
}
