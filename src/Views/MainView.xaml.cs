/*
 * Master-detail shell page that notifies the menu pane's view model each time the pane opens, if
 * that view model implements IHandleViewAppearing.
 */
using Zalraria.ViewModels.Base;
using Xamarin.Forms;

namespace Zalraria.Views
{
    public partial class MainView : MasterDetailPage
    {
        public MainView()
        {
            InitializeComponent();
            IsPresentedChanged += Handle_IsPresentedChanged;
        }

        async void Handle_IsPresentedChanged(object sender, System.EventArgs e)
        {
            if (IsPresented)
            {
                // Closing the pane triggers nothing; other binding contexts are skipped.
                if (Master.BindingContext is IHandleViewAppearing handleViewAppearing)
                    await handleViewAppearing.OnViewAppearingAsync(this);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
