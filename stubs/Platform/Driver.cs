// Stands in for the person's fingers on the phone: runs one typed command (README, "Typed
// commands") on the UI loop as Android's views and Xamarin.Forms' renderers would, waits
// until the app has settled and returns the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using GMap = Xamarin.Forms.GoogleMaps.Map;
using Pin = Xamarin.Forms.GoogleMaps.Pin;

namespace Zalraria.Platform
{
    public class Driver
    {
        public const string Commands = "tap TEXTO | type CAMPO TEXTO | pick CAMPO VALOR | answer BOTÓN | back | menu | gps LAT LNG [PRECISIÓN] | gps off | drag LAT LNG | push TIPO VISTA JSON | open zalraria://HOST/VISTA | wait SEGUNDOS | quit";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public Driver(UiLoop loop, Screen screen) { Loop = loop; Screen = screen; }

        public UiLoop Loop { get; }
        public Screen Screen { get; }
        public bool Quit { get; private set; }

        /// <summary>The page shown now (under any popup), read on the UI loop.</summary>
        public Page CurrentPage => Loop.Invoke(() => Screen.CurrentPage);
        public Page TopPopup => Loop.Invoke(() => Screen.TopPopup);
        public Dialog CurrentDialog => Loop.Invoke(() => Screen.CurrentDialog);
        public string Render() => Loop.Invoke(Screen.Render);

        /// <summary>Runs one command line, lets the app settle and returns the screen, after a "! note" line if any.</summary>
        public string Run(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var verb = parts[0].ToLowerInvariant();
            var args = parts.Length > 1 ? parts[1].Trim() : "";
            string note = null;
            if (verb == "wait")
            {
                if (double.TryParse(args, NumberStyles.Float, Inv, out var seconds)) Thread.Sleep(TimeSpan.FromSeconds(Math.Min(Math.Max(seconds, 0), 600)));
                else note = "wait SEGUNDOS";
            }
            else note = Loop.Invoke(() => Execute(verb, args));
            if (!Loop.WaitIdle(maxMs: 10000)) note = (note == null ? "" : note + "; ") + "la app sigue ocupada";
            return (note == null ? "" : "! " + note + "\n") + Render();
        }

        string Execute(string verb, string args)
        {
            switch (verb)
            {
                case "tap": return Screen.CurrentDialog != null ? "hay un diálogo esperando: answer BOTÓN" : Tap(Unquote(args));
                case "type": return Type(args);
                case "pick": return Pick(args);
                case "answer":
                    var dialog = Screen.CurrentDialog;
                    return dialog == null ? "no hay diálogo" : dialog.Answer(Unquote(args)) ? null : $"el diálogo no tiene el botón '{Unquote(args)}'";
                case "back": return Back();
                case "menu":
                    if (!(Screen.RootPage is FlyoutPage flyout)) return "esta pantalla no tiene menú";
                    flyout.IsPresented = true;
                    return null;
                case "gps":
                    if (args == "off") { DevicePosition.Current = null; return null; } // location turned off
                    var n = args.Replace(",", " ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    double acc = 5;
                    if (n.Length < 2 || n.Length > 3 || !double.TryParse(n[0], NumberStyles.Float, Inv, out var lat) || !double.TryParse(n[1], NumberStyles.Float, Inv, out var lng)
                        || n.Length == 3 && !double.TryParse(n[2], NumberStyles.Float, Inv, out acc))
                        return "gps LAT LNG [PRECISIÓN] | gps off";
                    DevicePosition.Current = new Location(lat, lng) { Accuracy = acc }; // the phone's GPS receiver
                    ScooterGps(lat, lng);
                    return null;
                case "drag": // a finger drags the map until its centre is at LAT LNG
                    var d = args.Replace(",", " ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var map = Screen.Visible(Screen.TouchPage).OfType<GMap>().FirstOrDefault();
                    if (map == null) return "no veo un mapa";
                    if (d.Length != 2 || !double.TryParse(d[0], NumberStyles.Float, Inv, out var dlat) || !double.TryParse(d[1], NumberStyles.Float, Inv, out var dlng))
                        return "drag LAT LNG";
                    map.SendCameraMovedByGesture(new Xamarin.Forms.GoogleMaps.Position(dlat, dlng));
                    return null;
                case "push": return Push(args);
                case "open": return Open(args);
                case "quit": Quit = true; return null;
                default: return $"no conozco '{verb}': {Commands}";
            }
        }

        static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// A scooter carries its own GPS: while ridden it is where its rider is, and it tells the server
        /// stand-in so (with the rider's token, as the server knows rides by user). Nothing without a server or a session.
        /// </summary>
        static void ScooterGps(double lat, double lng)
        {
            var server = Environment.GetEnvironmentVariable("ZALRARIA_SERVER");
            if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(AppSettings.AccessToken)) return;
            var request = new HttpRequestMessage(HttpMethod.Post, server.TrimEnd('/') + "/scooter_gps")
            {
                Content = new StringContent(FormattableString.Invariant($"{{\"latitude\":{lat},\"longitude\":{lng}}}"), Encoding.UTF8, "application/json"),
            };
            request.Headers.Add("X-zalraria-token", AppSettings.AccessToken);
            try { Http.Send(request).Dispose(); } catch (HttpRequestException) { }
        }

        static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;

        // The best match: exact text (case ignored), then an image name without extension, then text containing it.
        static T Find<T>(IEnumerable<T> items, string wanted, Func<T, IEnumerable<string>> keys) where T : class
        {
            T found = null;
            int best = 3;
            foreach (var item in items)
                foreach (var key in keys(item).Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k.Trim()))
                {
                    int m = string.Equals(key, wanted, StringComparison.OrdinalIgnoreCase) ? 0
                        : string.Equals(System.IO.Path.GetFileNameWithoutExtension(key), wanted, StringComparison.OrdinalIgnoreCase) ? 1
                        : key.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0 ? 2 : 3;
                    if (m < best) { best = m; found = item; }
                    if (m == 0) return found;
                }
            return found;
        }

        static IEnumerable<string> Keys(object o)
        {
            if (o is Element e) { yield return e.AutomationId; yield return e.StyleId; }
            yield return o is Label l ? Screen.LabelText(l) : o is Button b ? b.Text : o is ToolbarItem t ? t.Text : (o as Pin)?.Label;
            yield return Screen.Name((o as Button)?.ImageSource ?? (o as ImageButton)?.Source ?? (o as Image)?.Source ?? (o as ToolbarItem)?.IconImageSource);
        }

        string Tap(string text)
        {
            var page = Screen.TouchPage;
            if (page == null) return "no hay pantalla";
            var target = Find((page == Screen.TopPopup ? new object[0] : page.ToolbarItems.Cast<object>())
                .Concat(Screen.Visible(page).SelectMany(e => e is GMap m ? new object[] { e }.Concat(m.Pins) : new object[] { e })), text, Keys);
            if (target == null) return $"no veo '{text}'";
            if (target is ToolbarItem item)
            {
                if (!item.IsEnabled) return $"'{text}' está inactivo";
                ((IMenuItemController)item).Activate();
                return null;
            }
            if (target is Pin pin)
            {
                Screen.Visible(page).OfType<GMap>().First(m => m.Pins.Contains(pin)).SendPinClicked(pin);
                return null;
            }
            // The innermost view that takes the touch, from the one found up to the page.
            for (var e = (Element)target; e != null && !(e is Page); e = e.Parent)
            {
                var taps = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (!(e is Button || e is ImageButton || e is InputView || taps?.Count > 0 || e is Cell)) continue;
                if (e is VisualElement v && !v.IsEnabled) return $"'{text}' está inactivo";
                switch (e)
                {
                    case IButtonController b: b.SendPressed(); b.SendReleased(); b.SendClicked(); break;
                    // An input view only takes the focus here. No on-screen keyboard appears as on
                    // a phone, and text arrives only through a type command.
                    case InputView input: Screen.Focus(input); break;
                    case Cell cell:
                        if (!(cell.Parent is ListView list)) continue;
                        if (!list.IsGroupingEnabled) { list.NotifyRowTapped(Screen.Cells(list).ToList().IndexOf(cell), cell); break; }
                        var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                        for (int g = 0; g < items.Count; g++)
                            if (items.GetGroup(g).IndexOf(cell) is int i && i >= 0) list.NotifyRowTapped(g, i, cell);
                        break;
                    default:
                        // With no single-tap recognizer, one tap here fires the first recognizer
                        // even when it asks for two taps, which on a phone would need a double
                        // tap.
                        foreach (var tap in taps.Where(t => t.NumberOfTapsRequired <= 1).DefaultIfEmpty(taps[0])) tap.SendTapped((View)e);
                        break;
                }
                return null;
            }
            return $"'{text}' no responde al toque";
        }

        // "CAMPO TEXTO": a quoted field, else the longest run of first words that names a field.
        static (T, string) Split<T>(string args, Func<string, T> find) where T : class
        {
            var end = args.StartsWith("\"") ? args.IndexOf('"', 1) : -1;
            if (end > 0) return (find(args.Substring(1, end - 1)), Unquote(args.Substring(end + 1).Trim()));
            var words = args.Split(' ');
            for (int n = words.Length; n >= 1; n--)
                if (find(string.Join(" ", words.Take(n))) is T field) return (field, Unquote(string.Join(" ", words.Skip(n))));
            return (null, null);
        }

        View Field(string name, Func<View, bool> kind, Func<View, string> title) =>
            Find(Screen.Visible(Screen.TouchPage).OfType<View>().Where(kind), name, f => new[] { title(f), f.AutomationId, f.StyleId });

        // Typing: the field takes the focus, is cleared, then gets the text a key at a time up to its MaxLength.
        string Type(string args)
        {
            var (view, text) = Split(args, name => Field(name, v => v is InputView, f => (f as Entry)?.Placeholder ?? (f as Editor)?.Placeholder));
            var field = view as InputView;
            if (field == null) return $"no veo el campo en '{args}'";
            if (!field.IsEnabled || field.IsReadOnly) return "el campo está inactivo";
            Screen.Focus(field);
            var control = (IElementController)field;
            // The field is cleared before typing, whereas keys on a phone would add to any text
            // already there.
            if (!string.IsNullOrEmpty(field.Text)) control.SetValueFromRenderer(InputView.TextProperty, "");
            foreach (var ch in text.TakeWhile(_ => (field.Text ?? "").Length < field.MaxLength))
                control.SetValueFromRenderer(InputView.TextProperty, (field.Text ?? "") + ch);
            return null;
        }

        string Pick(string args)
        {
            var (field, value) = Split(args, name => Field(name, v => v is Picker || v is DatePicker, f => (f as Picker)?.Title));
            if (field is Picker p)
            {
                // The value must equal one of the items, with case ignored. Its index is then set
                // directly, with no picker dialog opened as on a phone.
                var index = p.Items.ToList().FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
                if (index < 0) return $"'{value}' no está entre: {string.Join(", ", p.Items)}";
                ((IElementController)p).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
                return null;
            }
            if (!(field is DatePicker d)) return $"no veo el selector en '{args}'";
            if (!DateTime.TryParseExact(value, new[] { "yyyy-MM-dd", "dd/MM/yyyy", "d/M/yyyy" }, Inv, DateTimeStyles.None, out var date))
                return "fecha como AAAA-MM-DD";
            if (date < d.MinimumDate || date > d.MaximumDate) return $"la fecha va de {d.MinimumDate:yyyy-MM-dd} a {d.MaximumDate:yyyy-MM-dd}";
            ((IElementController)d).SetValueFromRenderer(DatePicker.DateProperty, date);
            return null;
        }

        // A push message "TIPO VISTA JSON" (JSON = its properties; its webViewTitle, webViewUrl and customerJourneyMapId keys are the
        // message's own). A popup comes in with the app in front: ZalrariaFirebaseMessagingService hands it to LinkedNotification.
        // Any other type is the notification tapped: SplashActivity keeps its extras in AppSettings for the map at the next start.
        string Push(string args)
        {
            var p = args.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length < 2) return "push TIPO VISTA JSON";
            var json = p.Length > 2 ? p[2] : "";
            Newtonsoft.Json.Linq.JObject keys = null;
            try { keys = Newtonsoft.Json.Linq.JObject.Parse(json); } catch (Newtonsoft.Json.JsonException) { }
            string Key(string k) => (string)keys?[k] ?? "";
            var data = new Zalraria.Services.NotificationData
            {
                Type = Zalraria.Services.NotificationData.ParseEnum<Zalraria.Services.NotificationData.NotificationType>(p[0]),
                Properties = json, ViewModel = p[1], WebViewTitle = Key("webViewTitle"), WebViewUrl = Key("webViewUrl"), CustomerJourneyMapId = Key("customerJourneyMapId"),
            };
            if (data.Type == Zalraria.Services.NotificationData.NotificationType.Popup || data.Type == Zalraria.Services.NotificationData.NotificationType.NotificationPopup)
            {
                new Zalraria.Services.Notification.LinkedNotification().CallActionType(data);
                return null;
            }
            new Zalraria.Platform.Services.NotificationService().SaveNotificationData(data);
            AppSettings.NotificationReceivedType = p[0];
            return "notificación guardada: se abre al iniciar la app";
        }

        // A zalraria:// link, as MainActivity.CheckUrlInformation: the first path segment, kept only for a signed-in user.
        string Open(string args)
        {
            if (!Uri.TryCreate(Unquote(args), UriKind.Absolute, out var uri) || uri.Scheme != "zalraria") return "open zalraria://HOST/VISTA";
            var segments = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0 || string.IsNullOrEmpty(AppSettings.AccessToken)) return null;
            AppSettings.NotificationReceivedType = "NotificationLinkedView";
            AppSettings.NotificationReceivedViewModel = Uri.UnescapeDataString(segments[0]);
            return "enlace guardado: se abre al iniciar la app";
        }

        // Android's back button: the dialog, the popup, the open menu, then the pages' own handling.
        string Back()
        {
            if (Screen.CurrentDialog is Dialog dialog) { dialog.Dismiss(); return null; }
            if (Screen.TopPopup is Page popup)
            {
                if (!popup.SendBackButtonPressed()) PopupNavigation.Instance.PopAsync();
                return null;
            }
            if (Screen.RootPage is FlyoutPage flyout && flyout.IsPresented) { flyout.IsPresented = false; return null; }
            // When no page handles back, the app stays as it is here, while Android would close it
            // or send it to the background.
            return Screen.RootPage?.SendBackButtonPressed() == true ? null : "nada que volver: Android dejaría la app en segundo plano";
        }
    }
}
