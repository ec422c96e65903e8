/*
 * Copies the displayed reference text to the clipboard when tapped, then shows a confirmation
 * toast through the dialog service taken from the locator.
 */
using Zalraria.Services.Dialog;
using Zalraria.ViewModels.Base;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OxxoPayReferenceDetailsView : ContentView
    {
        public OxxoPayReferenceDetailsView()
        {
            // Loads the compiled XAML layout, which creates the Reference control that
            // Handle_Tapped reads.
            InitializeComponent();
        }

        private void Handle_Tapped(object sender, EventArgs e)
        {
            Clipboard.SetTextAsync( Reference.Text);
            // The toast appears without waiting for the clipboard write to finish.
            Locator.Instance.Resolve<IDialogService>().ShowToast("¡La referencia ha sido copiada!", 2500);
        }
    }
}
