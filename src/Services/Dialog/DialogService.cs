/*
 * Shows alerts, toasts, confirmations, action sheets and a loading indicator through the shared
 * UserDialogs instance, mostly passing the arguments straight through.
 */
using System;
using Acr.UserDialogs;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Zalraria.Services.Dialog
{
    public class DialogService : IDialogService
    {
        public Task ShowAlertAsync(string message, string title, string buttonLabel)
        {
            return UserDialogs.Instance.AlertAsync(message, title, buttonLabel);
        }

        /// <summary>
        /// Duration is in milliseconds. Toasts always appear at the top on a dark slate-gray
        /// background, whatever the caller passes.
        /// </summary>
        public void ShowToast(string message, int duration = 3000)
        {
            var toast = new ToastConfig(message);
            toast.SetDuration(duration);
            toast.SetPosition(ToastPosition.Top);
            toast.BackgroundColor = Color.DarkSlateGray;
            UserDialogs.Instance.Toast(toast);
        }

        public Task<bool> ShowConfirmAsync(string message, string title, string okLabel, string cancelLabel)
        {
            return UserDialogs.Instance.ConfirmAsync(message, title, okLabel, cancelLabel);
        }

        public Task<string> SelectActionAsync(string message, string title, IEnumerable<string> options)
        {
            // Uses the fixed label "Cancel" for the cancel button.
            return SelectActionAsync(message, title, "Cancel", options);
        }

        public async Task<string> SelectActionAsync(string message, string title, string cancelLabel, IEnumerable<string> options)
        {
            // The checks sit inside the try. So null or empty options, like any failure of the
            // sheet itself, end in an empty string rather than an exception.
            try
            {
                if (options == null)
                {
                    throw new ArgumentNullException(nameof(options));
                }
                if (!options.Any())
                {
                    throw new ArgumentException("No options provided", nameof(options));
                }

                string selection = await UserDialogs.Instance.ActionSheetAsync(message, cancelLabel, null, null, options.ToArray());
                // Any value not among the options, such as the one from the cancel button, comes
                // back as cancelLabel, so callers only need to compare against that.
                return options.Contains(selection) ? selection : cancelLabel;
            }
            catch
            {
                return string.Empty;
            }
        }

        public void ShowActivityIndicator(string title = "Cargando")
        {
            UserDialogs.Instance.ShowLoading(title);
        }

        /// <summary>
        /// Hides the loading indicator that ShowActivityIndicator displayed.
        /// </summary>
        public void HideActivityIndicator()
        {
            UserDialogs.Instance.HideLoading();
        }
    }
}
