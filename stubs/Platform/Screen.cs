// Stands in for the Android screen: what Xamarin.Forms' renderers do after each turn of the UI loop
// (IsPlatformEnabled, layout, Appearing/Disappearing, focus, alerts and action sheets), with the
// Rg.Plugins.Popup stack and the Acr.UserDialogs dialogs on top, and the screen as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using GMap = Xamarin.Forms.GoogleMaps.Map;

namespace Zalraria.Platform
{
    /// <summary>A dialog waiting for the person's answer: a Forms alert or action sheet, or an Acr dialog.</summary>
    public class Dialog
    {
        internal Func<string, bool> OnAnswer;
        internal Action OnDismiss;
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public IReadOnlyList<string> Buttons { get; internal set; }
        /// <summary>Presses the button with this text (case ignored); false if it has none.</summary>
        public bool Answer(string button) => OnAnswer(button);
        /// <summary>Closes it as Android's back button does.</summary>
        public void Dismiss() => OnDismiss();
    }

    public class Screen : INavigation
    {
        /// <summary>
        /// A fixed screen size in device-independent units is used for every layout, whereas on
        /// Android the size comes from the device and changes when it rotates.
        /// </summary>
        public const double Width = 411, Height = 823;
        readonly List<Dialog> _formsDialogs = new List<Dialog>();
        readonly ConditionalWeakTable<VisualElement, object> _hooked = new ConditionalWeakTable<VisualElement, object>();
        List<Page> _shown = new List<Page>();
        int _toastsSeen;

        public Screen(UiLoop loop)
        {
            loop.Idle = Update;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) =>
                Add(a.Title, a.Message, new[] { a.Accept, a.Cancel }, b => a.SetResult(b == a.Accept), () => a.SetResult(false)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) =>
                Add(a.Title, null, a.Buttons.Concat(new[] { a.Destruction, a.Cancel }), a.SetResult, () => a.SetResult(null)));
        }

        void Add(string title, string message, IEnumerable<string> buttons, Action<string> press, Action dismiss)
        {
            var d = new Dialog { Title = title, Message = message, Buttons = buttons.Where(b => b != null).ToList() };
            d.OnAnswer = typed =>
            {
                var button = d.Buttons.FirstOrDefault(b => string.Equals(b.Trim(), typed.Trim(), StringComparison.OrdinalIgnoreCase));
                if (button == null) return false;
                _formsDialogs.Remove(d);
                press(button);
                return true;
            };
            d.OnDismiss = () => { _formsDialogs.Remove(d); dismiss(); };
            _formsDialogs.Add(d);
        }

        // The platform's navigation model, as Android's Platform: the modal pages, all dropped when
        // MainPage changes (Platform.SetPage).
        readonly List<Page> _modals = new List<Page>();

        /// <summary>LoadApplication's part: the screen shows this app's MainPage and its modal pages.</summary>
        public void Load(Application app)
        {
            app.NavigationProxy.Inner = this;
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage)) return;
                _modals.Clear();
                app.NavigationProxy.Inner = this;
            };
        }

        public IReadOnlyList<Page> ModalStack => _modals;
        public IReadOnlyList<Page> NavigationStack => new Page[0];
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        /// <summary>
        /// The animated flag is ignored and the task is already complete when returned, with no
        /// modal animation to wait for as there is on Android.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated) { _modals.Add(page); return Task.CompletedTask; }
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated)
        {
            var page = _modals.Last();
            _modals.Remove(page);
            return Task.FromResult(page);
        }
        Exception NoStack() => new InvalidOperationException("Sin NavigationPage: como en Android, usa una NavigationPage.");
        public void InsertPageBefore(Page page, Page before) => throw NoStack();
        public Task<Page> PopAsync() => throw NoStack();
        public Task<Page> PopAsync(bool animated) => throw NoStack();
        public Task PopToRootAsync() => throw NoStack();
        public Task PopToRootAsync(bool animated) => throw NoStack();
        public Task PushAsync(Page page) => throw NoStack();
        public Task PushAsync(Page page, bool animated) => throw NoStack();
        public void RemovePage(Page page) => throw NoStack();

        static ConsoleUserDialogs Acr => UserDialogs.Instance as ConsoleUserDialogs;

        public Dialog CurrentDialog
        {
            get
            {
                if (_formsDialogs.Count > 0) return _formsDialogs[0];
                var d = Acr?.CurrentDialog;
                return d == null ? null : new Dialog { Title = d.Title, Message = d.Message, Buttons = d.Buttons, OnAnswer = d.Answer, OnDismiss = d.Dismiss };
            }
        }

        public VisualElement FocusedElement { get; private set; }

        /// <summary>The top of the app's page stack: the modal on top, else MainPage.</summary>
        public Page RootPage => _modals.Count > 0 ? _modals[_modals.Count - 1] : Application.Current?.MainPage;

        /// <summary>The page the person sees under any popup: the open menu, else the detail's current page.</summary>
        public Page CurrentPage
        {
            get
            {
                for (var page = RootPage; ; )
                    if (page is FlyoutPage f) page = f.IsPresented ? f.Flyout : f.Detail;
                    else if (page is NavigationPage n) page = n.CurrentPage;
                    else return page;
            }
        }

        public Page TopPopup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        /// <summary>The page the person can touch: the top popup, else the current page.</summary>
        public Page TouchPage => TopPopup ?? CurrentPage;

        // Pages that have appeared: down to the detail's current page, the menu while open, the popups.
        List<Page> Chain()
        {
            var list = new List<Page>();
            void Add(Page p)
            {
                if (p == null) return;
                list.Add(p);
                if (p is FlyoutPage f) { Add(f.Detail); if (f.IsPresented) Add(f.Flyout); }
                else if (p is NavigationPage n) Add(n.CurrentPage);
            }
            Add(RootPage);
            list.AddRange(PopupNavigation.Instance.PopupStack);
            return list;
        }

        /// <summary>The screen pass, run on the UI loop whenever it runs out of work.</summary>
        public void Update()
        {
            var chain = Chain();
            foreach (var page in chain) Enable(page);
            if (chain.SequenceEqual(_shown)) return;
            foreach (var root in new[] { RootPage }.Concat(PopupNavigation.Instance.PopupStack).Where(p => p != null))
            {
                root.Layout(new Rectangle(0, 0, Width, Height));
                root.ForceLayout();
            }
            var old = _shown;
            _shown = chain;
            foreach (var page in Enumerable.Reverse(old).Where(p => !chain.Contains(p))) page.SendDisappearing();
            foreach (var page in chain.Where(p => !old.Contains(p))) page.SendAppearing();
        }

        void Enable(Element element)
        {
            if (element is VisualElement v)
            {
                v.IsPlatformEnabled = true;
                if (!_hooked.TryGetValue(v, out _))
                {
                    _hooked.Add(v, null);
                    // Every focus request is reported as taken here, whereas an Android renderer
                    // reports whether its native view actually took the focus.
                    v.FocusChangeRequested += (s, e) => { e.Result = true; if (e.Focus) Focus(v); else if (FocusedElement == v) Focus(null); };
                }
                // No video decoder here: a shown video that plays reaches its end at once.
                if (v is Zalraria.Controls.MediaElement media && media.Source != null && media.CurrentState == Zalraria.Controls.MediaElementState.Playing)
                    Device.BeginInvokeOnMainThread(() => { if (media.CurrentState == Zalraria.Controls.MediaElementState.Playing) media.OnMediaEnded(); });
            }
            if (!(element is Page) || element is ContentPage)
                foreach (var child in Children(element, false)) Enable(child);
        }

        /// <summary>Moves the focus (null: nowhere), raising Unfocused and Focused as the keyboard does.</summary>
        public void Focus(VisualElement element)
        {
            if (FocusedElement == element) return;
            var previous = FocusedElement;
            FocusedElement = element;
            if (previous != null) ((IElementController)previous).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            if (element != null) ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        /// <summary>Children as the renderers see them: logical children, a ListView's cells, a cell's view.</summary>
        internal static IEnumerable<Element> Children(Element element, bool visibleOnly)
        {
            if (element is ListView list)
            {
                var lv = (IListViewController)list;
                return new[] { lv.HeaderElement }.Concat(Cells(list)).Concat(new[] { lv.FooterElement }).Where(c => c != null && (!visibleOnly || !(c is VisualElement v) || v.IsVisible));
            }
            if (element is ViewCell cell) return cell.View == null ? new Element[0] : new Element[] { cell.View };
            return ((IElementController)element).LogicalChildren.Where(c => !visibleOnly || !(c is VisualElement v) || v.IsVisible).ToList();
        }

        // A recycling ListView makes new cells at each look; a renderer keeps the ones it shows, so
        // they are kept here until the items change (a replaced item's cell is unhooked).
        static readonly ConditionalWeakTable<ListView, Tuple<object, int, List<Cell>>> Shown = new ConditionalWeakTable<ListView, Tuple<object, int, List<Cell>>>();

        internal static IEnumerable<Cell> Cells(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (Shown.TryGetValue(list, out var kept) && kept.Item1 == list.ItemsSource && kept.Item2 == items.Count && kept.Item3.All(c => c.Parent != null)) return kept.Item3;
            // A grouped list shows each group's header cell above the group's cells.
            var cells = list.IsGroupingEnabled ? Enumerable.Range(0, items.Count).SelectMany(g => new[] { items.GetGroup(g).HeaderContent }.Where(h => h != null).Concat(items.GetGroup(g))).ToList() : items.ToList();
            Shown.Remove(list);
            Shown.Add(list, Tuple.Create((object)list.ItemsSource, items.Count, cells));
            return cells;
        }

        internal static IEnumerable<Element> Visible(Element root) =>
            root == null ? new Element[0] : new[] { root }.Concat(Children(root, true).SelectMany(Visible));

        public string Render()
        {
            var page = CurrentPage;
            if (page == null) return "(pantalla vacía)\n";
            var sb = new StringBuilder($"== {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"")}\n");
            if (page.ToolbarItems.Count > 0) sb.AppendLine("  toolbar: " + string.Join(" ", page.ToolbarItems.Select(t => $"[{t.Text ?? Name(t.IconImageSource)}]")));
            RenderTree(sb, page);
            if (TopPopup != null) { sb.AppendLine($"-- popup {TopPopup.GetType().Name}"); RenderTree(sb, TopPopup); }
            var dialog = CurrentDialog;
            if (dialog != null)
                sb.AppendLine($"-- dialog: {dialog.Title}{(dialog.Message == null ? "" : " — " + OneLine(dialog.Message))} " + string.Join(" ", dialog.Buttons.Select(b => $"[{b}]")));
            if (Acr?.LoadingTitle != null) sb.AppendLine($"-- cargando: {Acr.LoadingTitle}");
            if (Acr != null)
                lock (Acr.Toasts)
                {
                    foreach (var toast in Acr.Toasts.Skip(_toastsSeen)) sb.AppendLine($"-- toast: {toast.Message}");
                    _toastsSeen = Acr.Toasts.Count;
                }
            return sb.ToString();
        }

        static void RenderTree(StringBuilder sb, Element element)
        {
            var line = Describe(element);
            if (line != null) sb.Append("  ").AppendLine(line);
            if (!(element is Cell))
                foreach (var child in Children(element, true)) RenderTree(sb, child);
        }

        internal static string OneLine(string s) => s?.Replace("\r", "").Replace("\n", " / ").Trim();

        internal static string Name(ImageSource source) =>
            source is FileImageSource f ? f.File : source is UriImageSource u ? u.Uri?.ToString() : source?.GetType().Name;

        internal static string LabelText(Label l) => OneLine(l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text);

        static string Id(Element e) => e.AutomationId ?? e.StyleId;

        // The headers the app's web view renderers load their URL with.
        static string WebHeaders(WebView w) =>
            ((w as Zalraria.Controls.SyraRioChatWebView)?.CustomHeaderValue ?? (w as Zalraria.Controls.SyraRioWebView)?.CustomHeaderValue) is Dictionary<string, string> h && h.Count > 0
                ? " (" + string.Join(", ", h.Select(p => $"{p.Key}: {p.Value}")) + ")" : "";

        static string Describe(Element e)
        {
            switch (e)
            {
                case Label l: return string.IsNullOrEmpty(LabelText(l)) ? null : LabelText(l);
                case Button b: return $"[{OneLine(b.Text) ?? Name(b.ImageSource)}]" + (b.IsEnabled ? "" : " (inactivo)");
                case ImageButton ib: return $"[{Name(ib.Source)}]" + (ib.IsEnabled ? "" : " (inactivo)");
                case Entry en: return $"entry {en.Placeholder ?? Id(en)} = {en.Text}";
                case Editor ed: return $"entry {ed.Placeholder ?? Id(ed)} = {OneLine(ed.Text)}";
                case Picker p: return $"picker {p.Title ?? Id(p)} = {(p.SelectedIndex >= 0 ? p.Items[p.SelectedIndex] : "")}";
                case DatePicker d: return $"date {Id(d)} = {d.Date:yyyy-MM-dd}";
                case Image i: return i.Source == null ? null : $"image {Name(i.Source)}";
                case WebView w: return $"web {(w.Source as UrlWebViewSource)?.Url ?? (w.Source != null ? "(html)" : "")}" + WebHeaders(w);
                case ActivityIndicator a: return a.IsRunning ? "(cargando…)" : null;
                case Zalraria.Controls.MediaElement me: return me.Source == null ? null : $"video {me.Source}";
                case Zalraria.Controls.AnimationView an: return an.Animation == null ? null : $"animación {an.Animation}" + (an.IsPlaying ? " (en curso)" : "");
                case ViewCell c: return "* " + string.Join(" | ", Visible(c.View).Select(Describe).Where(x => x != null));
                case GMap m: return string.Join("\n  ", new[] { $"map {m.CameraPosition?.Target}".TrimEnd() }.Concat(m.Pins.Select(p => $"pin {(string.IsNullOrEmpty(p.Label) ? p.Icon?.BundleName : p.Label)} @ {p.Position}"))
                    .Concat(m.Polygons.Select(p => $"polygon {string.Join(" ", p.Positions)}")).Concat(m.Polylines.Select(p => $"route {string.Join(" ", p.Positions)}")));
                default: return null;
            }
        }
    }
}
