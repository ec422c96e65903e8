/*
 * Code-behind for a chat view that reloads its embedded web page each time the view's visibility
 * changes.
 */
using System;
using System.ComponentModel;
using Zalraria.Controls;
using Zalraria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyraRioChatView : ContentView
    {
        public SyraRioChatView()
        {
            InitializeComponent();
        }

        private void Handle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (BindingContext == null)
                return;

            // Only visibility changes matter here; all other property notifications are ignored.
            if (e.PropertyName.Equals(ContentView.IsVisibleProperty.PropertyName))
            {
                // Clearing the source first unloads the page when the view is hidden and forces a
                // fresh load when it is shown again.
                SupportChatView.Source = "";
                if (IsVisible)
                {
                    SupportChatView.Source = "https://portal.example/chat-de-soporte-desde-app";
                }
            }
        }
    }
}
