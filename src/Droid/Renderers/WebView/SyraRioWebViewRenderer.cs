/*
 * Shows the SyraRioWebView control in a native WebView with JavaScript on, a fixed mobile user
 * agent, and pinch zoom. The WebView is created once, with default settings. All configuration and
 * the first load happen when an element is attached, and a reload follows every Source change.
 * Every load installs a fresh CustomWebViewClient built with the element's header dictionary and
 * passes the same headers to LoadUrl. That client drives the loading indicator through its
 * page-start and page-finish callbacks.
 */
using Android.Content;
using Android.Views;
using Android.Webkit;
using Zalraria.Controls;
using Zalraria.Droid.Renderers.WebView;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SyraRioWebView), typeof(SyraRioWebViewRenderer))]
namespace Zalraria.Droid.Renderers.WebView
{
    /// <summary>
    /// Hosts a SyraRioWebView in a native Android WebView. Each load sends the element's custom
    /// headers and shows an activity indicator while a page loads.
    /// </summary>
    public class SyraRioWebViewRenderer : ViewRenderer<SyraRioWebView, Android.Webkit.WebView>
    {
        /// <summary>
        /// Saved so that the native WebView can be built in OnElementChanged.
        /// </summary>
        Context _localContext;

        public SyraRioWebViewRenderer(Context context) : base(context)
        {
            _localContext = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SyraRioWebView> e)
        {
            base.OnElementChanged(e);

            // The WebView is created only when there is no control yet. It keeps the default
            // settings until an element arrives.
            if (Control == null)
            {
                var webView = Control;
                webView = new Android.Webkit.WebView(_localContext);

                SetNativeControl(webView);
            }

            if (e.NewElement != null)
            {
                // A fixed mobile user agent string replaces the WebView default for every request.
                Control.Settings.UserAgentString = "Mozilla/5.0 (Linux; Android 6.0.1; SM-G532G Build/MMB29T) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/63.0.3239.83 Mobile Safari/537.36";
                Control.Settings.JavaScriptEnabled = true;

                Control.Settings.BuiltInZoomControls = true;
                Control.Settings.SetSupportZoom(true);
                Control.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
                Control.ScrollbarFadingEnabled = false;

                // With built-in zoom on and display controls off, the page can be pinch-zoomed but
                // no zoom buttons are drawn.
                Control.Settings.DisplayZoomControls = false;
                Control.Settings.BuiltInZoomControls = true;
                Control.Settings.SetSupportZoom(true);
                LoadUrl();
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Control == null)
            {
                return;
            }

            // Only Source triggers a reload; the new headers are read at that moment.
            if (e.PropertyName.Equals(nameof(SyraRioWebView.Source)))
            {
                LoadUrl();
            }
        }

        /// <summary>
        /// Returns without loading while Control or Element.Source is null. A Source that isn't a
        /// UrlWebViewSource gives a null url from the as-cast.
        /// </summary>
        private void LoadUrl()
        {
            if (Control != null && Element.Source != null)
            {
                var headers = Element.CustomHeaderValue;
                // Replacing the client on every load means that the loading indicator callbacks
                // always come from a client carrying the current headers.
                Control.SetWebViewClient(new CustomWebViewClient(headers));

                var url = Element.Source as UrlWebViewSource;
                Control.LoadUrl(url.Url, headers);
            }
        }
    }

    public class CustomWebViewClient : WebViewClient
    {
        /// <summary>
        /// Each client creates its own DialogService, and a new client is made on every load.
        /// </summary>
        private readonly Zalraria.Services.Dialog.DialogService _dialogService;

        public CustomWebViewClient(Dictionary<string, string> requestHeaders)
        {
            headers = requestHeaders;
            _dialogService = new Zalraria.Services.Dialog.DialogService();
        }

        /// <summary>
        /// Set from the constructor argument; it can be null if the element supplies no headers.
        /// </summary>
        public Dictionary<string, string> headers { get; set; } = null;

        public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            // This runs for each page navigation that starts, so the indicator appears again after
            // every redirect or link followed inside the WebView.
            _dialogService.ShowActivityIndicator("Cargando");
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);

            // Hides the indicator that OnPageStarted showed once the page has finished loading.
            _dialogService.HideActivityIndicator();
        }

        public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
        }
    }
}
