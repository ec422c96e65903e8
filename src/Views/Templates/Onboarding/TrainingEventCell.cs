/*
 * ViewCell with a fixed 120-unit height that displays a new TrainingEventCellView.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Templates.Onboarding
{
    public class TrainingEventCell : ViewCell
    {
        readonly INavigation navigation;

        /// <summary>
        /// navigation defaults to null, so the cell can be created without passing a navigation
        /// stack.
        /// </summary>
        public TrainingEventCell(INavigation navigation = null)
        {
            Height = 120;

            View = new TrainingEventCellView();
            this.navigation = navigation;
        }
    }
}
