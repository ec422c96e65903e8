using Xamarin.Forms;

namespace Zalraria.Helpers
{
    /// <summary>
    /// Asks the platform to make the status bar or the navigation bar translucent; MainActivity
    /// subscribes to these messages.
    /// </summary>
    public class StatusBarHelper
    {
        public static StatusBarHelper Instance { get; } = new StatusBarHelper();

        public void MakeTranslucentStatusBar(bool makeTranslucent)
        {
            MessagingCenter.Send(this, "TranslucentStatusChange", makeTranslucent);
        }

        public void MakeTraslucentNavigation(bool makeTranslucent)
        {
            MessagingCenter.Send(this, "TranslucentNavigationChange", makeTranslucent);
        }
    }
}
