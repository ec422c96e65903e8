/*
 * ViewCell whose constructor sets a new GroupHeaderView as the cell's displayed content.
 */
using Xamarin.Forms;

namespace Zalraria.Views.Templates.Onboarding
{
    public class GroupHeader : ViewCell
    {
        public GroupHeader()
        {
            View = new GroupHeaderView();
        }
    }
}
