/*
 * Close-button visibility, action label and command, and close command for popups passed to
 * NavigateToPopupAsync.
 */
using System.Windows.Input;

namespace Zalraria.Services.Popup
{
    public interface IPopupStruct
    {
        bool HasButtonClose { get; set; }
        string ActionText { get; set; }
        ICommand Action { get; set; }
        ICommand ActionOnClose { get; set; }
    }
}
