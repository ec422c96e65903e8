/*
 * Defines the user-facing dialog contract: awaited alerts, confirms and action sheets, a
 * fire-and-forget toast, and a show/hide activity indicator.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalraria.Services.Dialog
{
    public interface IDialogService
    {
        Task ShowAlertAsync(string message, string title, string buttonLabel);
        void ShowToast(string message, int duration = 2500);
        Task<bool> ShowConfirmAsync(string message, string title, string okLabel, string cancelLabel);
        Task<string> SelectActionAsync(string message, string title, IEnumerable<string> options);
        /// <summary>
        /// Same as the overload above, but with an explicit cancel button label.
        /// </summary>
        Task<string> SelectActionAsync(string message, string title, string cancelLabel, IEnumerable<string> options);
        /// <summary>
        /// This call is synchronous and is paired with HideActivityIndicator, which takes no
        /// argument, so callers must hide the indicator themselves. The default title is Spanish UI
        /// text.
        /// </summary>
        void ShowActivityIndicator(string title = "Cargando");
        void HideActivityIndicator();
    }
}
