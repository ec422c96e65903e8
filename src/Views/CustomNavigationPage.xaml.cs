/*
 * A navigation page that can skip size-driven layout and takes its bar colors from a given page,
 * with fixed fallbacks.
 */
using Xamarin.Forms;
using Zalraria.Utils;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
	public partial class CustomNavigationPage : NavigationPage
	{

        /// <summary>
        /// While true, OnSizeAllocated never calls the base method, so size changes don't relayout
        /// the page.
        /// </summary>
        public bool IgnoreLayoutChange { get; set; }

        public CustomNavigationPage()
		{
			InitializeComponent();
		}

        public CustomNavigationPage(Page root) : base(root)
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            if (IgnoreLayoutChange == false)
            {
                base.OnSizeAllocated(width, height);
            }
        }

        public void ApplyNavigationTextColor(Page targetPage)
        {
            var color = targetPage.GetTextColor();
            // Color.Default means no color was set, so white is used.
            BarTextColor = color == Color.Default ? Color.White : color;
        }

        public void ApplyNavigationBackgroundColor(Page targetPage)
        {
            var color = targetPage.GetBackgroundColor();
            // Likewise, a Default background falls back to the fixed hex color.
            BarBackgroundColor = color == Color.Default ? Color.FromHex("#00A5C3") : color;
        }
    }
}
