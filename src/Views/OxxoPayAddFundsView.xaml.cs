/*
 * Builds the view from its markup and moves keyboard focus to the amount entry once, on the first
 * layout change.
 */
namespace Zalraria.Views {
    
    
    /// <summary>
    /// OxxoPayAddFundsView
    /// </summary>
    public partial class OxxoPayAddFundsView : global::Xamarin.Forms.ContentView {
        
        public OxxoPayAddFundsView() {
            this.InitializeComponent();
            this.LayoutChanged += Handle_LayoutChanged;
        }
        
        void Handle_LayoutChanged(object sender, global::System.EventArgs e)
        {
            Entry_Amount.Focus();
            // Unsubscribing keeps later layout passes from pulling focus back to the amount entry.
            this.LayoutChanged -= Handle_LayoutChanged;
        }
    }
}
