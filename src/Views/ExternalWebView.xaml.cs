/*
 * A page that wraps a web view and moves it back or forward through its history when another part
 * of the app sends the matching MessagingCenter message. The handlers ignore their string argument
 * and do nothing when the web view has no history in that direction.
 */
#pragma warning disable 1591
#pragma warning disable 0414
#pragma warning disable 0169

using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
namespace Zalraria.Views {
    public partial class ExternalWebView : global::Xamarin.Forms.ContentPage {
        
        public ExternalWebView() {
            this.InitializeComponent();
        }
        
        protected override void OnAppearing() {
            // The subscriptions run each time the page appears. Only messages sent with a string
            // as sender reach these handlers.
            global::Xamarin.Forms.MessagingCenter.Subscribe<string>(this, "WebViewGoBack", GoBack);
            global::Xamarin.Forms.MessagingCenter.Subscribe<string>(this, "WebViewGoForward", GoForward);
            base.OnAppearing();
        }
        
        public void GoBack(string param) {
            // Calling without this check on an empty history is avoided, so a stray message has no
            // effect.
            if (this.ExternalWebview.CanGoBack)
                this.ExternalWebview.GoBack();
        }
        
        public void GoForward(string param) {
            // Same guard for the forward direction.
            if (this.ExternalWebview.CanGoForward)
                this.ExternalWebview.GoForward();
        }
    }
}
