/*
 * Hosts the SyraRioChatWebView control in a native Android WebView with JavaScript, DOM storage
 * and content/file access on, a fixed user agent, and pinch zoom without on-screen buttons. Page
 * script reaches native code through an object registered as "JSBridge". Its CloseAction posts a
 * "hidekeyboard" message and then calls the element's CloseAction, both on the main thread. File
 * chooser requests from the page are forwarded over MessagingCenter with the WebView's callback as
 * the sender. A page loads with the element's custom headers when an element is attached and again
 * whenever its Source property changes.
 */
using Android.Content;
using Android.OS;
using Android.Webkit;
using Zalraria.Controls;
using Zalraria.Droid.Renderers.WebView;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SyraRioChatWebView), typeof(SyraRioChatWebViewRenderer))]
namespace Zalraria.Droid.Renderers.WebView
{
    /// <summary>
    /// Android calls the methods marked JavascriptInterface and Export on a WebView background
    /// thread, not the UI thread, so any work that touches Xamarin.Forms is marshalled to the main
    /// thread.
    /// </summary>
    public class JSBridge : Java.Lang.Object
    {
        private readonly Zalraria.Services.Dialog.DialogService _dialogService;
        /// <summary>
        /// A weak reference, so that the bridge object held by the Java WebView does not keep the
        /// renderer alive. Once the renderer is collected, CloseAction does nothing.
        /// </summary>
        private readonly WeakReference<SyraRioChatWebViewRenderer> syraRioWebViewRender;

        public JSBridge(SyraRioChatWebViewRenderer webViewRender)
        {
            _dialogService = new Zalraria.Services.Dialog.DialogService();
            syraRioWebViewRender = new WeakReference<SyraRioChatWebViewRenderer>(webViewRender);
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("OpenAction")]
        public void OpenAction()
        {
            
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("CloseAction")]
        public void CloseAction()
        {
            // TryGetTarget returns false after the renderer has been garbage-collected; the page's
            // close request is then ignored.
            if (syraRioWebViewRender != null &&
                    syraRioWebViewRender.TryGetTarget(out SyraRioChatWebViewRenderer target))
            {
                // Both actions are queued in this order, so subscribers to "hidekeyboard" run
                // before the element's CloseAction.
                MainThread.BeginInvokeOnMainThread(delegate
                {
                    MessagingCenter.Send("quitar keyboard", "hidekeyboard");
                });

                // Element is null when the renderer has been detached from its control; the
                // null-conditional call skips the close in that case.
                MainThread.BeginInvokeOnMainThread(() => target.Element?.CloseAction());
            }
        }
    }

    public class CustomWebChromeClient : WebChromeClient
    {
        public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            // The callback is the message sender, so a subscriber must take it and pass the chosen
            // file URIs to it. Returning true tells the WebView that the chooser is handled
            // elsewhere.
            MessagingCenter.Send(filePathCallback, "OnShowFileChooser");
            return true;
        }
    }

    public class SyraRioChatWebViewRenderer : ViewRenderer<SyraRioChatWebView, Android.Webkit.WebView>
    {
        /// <summary>
        /// Kept so that the native WebView can be created later in OnElementChanged.
        /// </summary>
        Context _localContext;

        public SyraRioChatWebViewRenderer(Context context) : base(context)
        {
            _localContext = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SyraRioChatWebView> e)
        {
            base.OnElementChanged(e);

            // Control is null only the first time through, so the native WebView and its chrome
            // client are created just once per renderer.
            if (Control == null)
            {
                var webView = Control;
                webView = new Android.Webkit.WebView(_localContext);
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                webView.Settings.AllowContentAccess = true;
                webView.Settings.AllowFileAccess = true;
                webView.Settings.AllowFileAccessFromFileURLs = false;
                webView.Settings.AllowUniversalAccessFromFileURLs = false;
                webView.SetWebChromeClient(new CustomWebChromeClient());

                SetNativeControl(webView);
            }

            // These settings are applied again each time a new element is attached, and they
            // overwrite the WebView's default user agent with a fixed mobile one.
            if (e.NewElement != null)
            {
                Control.Settings.UserAgentString = "Mozilla/5.0 (Linux; Android 6.0.1; SM-G532G Build/MMB29T) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/63.0.3239.83 Mobile Safari/537.36";
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.DomStorageEnabled = true;
                Control.Settings.AllowContentAccess = true;
                Control.Settings.AllowFileAccess = true;
                Control.Settings.AllowFileAccessFromFileURLs = false;
                Control.Settings.AllowUniversalAccessFromFileURLs = false;

                Control.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
                Control.ScrollbarFadingEnabled = false;

                Control.Settings.DisplayZoomControls = false;
                Control.Settings.BuiltInZoomControls = true;
                Control.Settings.SetSupportZoom(true);
                // The interface is added before LoadUrl because WebView exposes an added object
                // only to pages loaded after the call; the page sees it as window.JSBridge.
                Control.AddJavascriptInterface(new JSBridge(this), "JSBridge");
                Control.SetWebChromeClient(new CustomWebChromeClient());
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

            // Only a change to Source reloads the page. Changes to other properties, including the
            // custom headers, take effect at the next load.
            if (e.PropertyName.Equals(nameof(SyraRioChatWebView.Source)))
            {
                LoadUrl();
            }
        }

        /// <summary>
        /// The headers go with this top-level request only. Only a UrlWebViewSource is handled,
        /// because the as-cast gives null for any other kind of source.
        /// </summary>
        private void LoadUrl()
        {
            if (Control != null && Element.Source != null)
            {
                var headers = Element.CustomHeaderValue;

                var url = Element.Source as UrlWebViewSource;
                Control.LoadUrl(url.Url, headers);
            }
        }
    }
}
