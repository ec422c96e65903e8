// Stand-in for the Acr.UserDialogs package (not served here). The default implementation writes
// alerts and toasts to Output (the console) and keeps each dialog pending until Answer is called
// with one of its buttons: the platform stand-in shows CurrentDialog and feeds the person's answer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();
    }

    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        IDisposable Toast(ToastConfig config);
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public enum ToastPosition { Bottom, Top }

    public class ToastConfig
    {
        public ToastConfig(string message) => Message = message;

        public string Message { get; set; }
        public TimeSpan Duration { get; set; } = TimeSpan.FromMilliseconds(2500);
        public ToastPosition Position { get; set; } = ToastPosition.Bottom;
        public Color? BackgroundColor { get; set; }

        public ToastConfig SetDuration(int millis) { Duration = TimeSpan.FromMilliseconds(millis); return this; }
        public ToastConfig SetPosition(ToastPosition position) { Position = position; return this; }
    }

    /// <summary>A dialog waiting for the person's answer.</summary>
    public class PendingDialog
    {
        readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal PendingDialog(string kind, string title, string message, IEnumerable<string> buttons)
            => (Kind, Title, Message, Buttons) = (kind, title, message, buttons.Where(b => !string.IsNullOrEmpty(b)).ToList());

        /// <summary>"alert", "confirm" or "actionsheet".</summary>
        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        public string CancelButton { get; internal set; }
        internal Task<string> Result => _answer.Task;

        /// <summary>Presses the button with this text (case ignored); false if there is none.</summary>
        public bool Answer(string button)
        {
            var chosen = Buttons.FirstOrDefault(b => b == button) ?? Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
            return chosen != null && _answer.TrySetResult(chosen);
        }

        /// <summary>Closes it as Android's back button does: the cancel button, or no answer.</summary>
        public void Dismiss() => _answer.TrySetResult(CancelButton);
    }

    public class ConsoleUserDialogs : IUserDialogs
    {
        readonly List<PendingDialog> _pending = new List<PendingDialog>();

        public Action<string> Output { get; set; } = Console.WriteLine;
        public event Action<PendingDialog> DialogShown;
        public PendingDialog CurrentDialog { get { lock (_pending) return _pending.FirstOrDefault(d => !d.Result.IsCompleted); } }
        public List<ToastConfig> Toasts { get; } = new List<ToastConfig>();
        /// <summary>The loading indicator's title while it shows, else null.</summary>
        public string LoadingTitle { get; private set; }

        async Task<string> Show(PendingDialog dialog, string cancel, CancellationToken? token)
        {
            dialog.CancelButton = cancel;
            lock (_pending) _pending.Add(dialog);
            Output?.Invoke($"[{dialog.Title}] {dialog.Message} ({string.Join(" | ", dialog.Buttons)})");
            DialogShown?.Invoke(dialog);
            using (token?.Register(dialog.Dismiss))
            {
                try { return await dialog.Result.ConfigureAwait(false); }
                finally { lock (_pending) _pending.Remove(dialog); }
            }
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            okText = okText ?? "OK";
            return Show(new PendingDialog("alert", title, message, new[] { okText }), okText, cancelToken);
        }

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            okText = okText ?? "OK";
            cancelText = cancelText ?? "Cancel";
            return await Show(new PendingDialog("confirm", title, message, new[] { okText, cancelText }), cancelText, cancelToken).ConfigureAwait(false) == okText;
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var all = (buttons ?? new string[0]).Concat(new[] { destructive, cancel });
            return Show(new PendingDialog("actionsheet", title, null, all), cancel, cancelToken);
        }

        /// <summary>
        /// Disposing the returned object does nothing to the toast in this stub, while in the
        /// library disposing it hides the toast.
        /// </summary>
        public IDisposable Toast(ToastConfig config)
        {
            lock (Toasts) Toasts.Add(config);
            Output?.Invoke($"Toast: {config.Message}");
            return new CancellationTokenSource();
        }

        /// <summary>
        /// ShowLoading only records the title here, with an empty string when none is given, and
        /// HideLoading only clears it. The library puts up a loading dialog instead.
        /// </summary>
        public void ShowLoading(string title = null) => LoadingTitle = title ?? string.Empty;

        public void HideLoading() => LoadingTitle = null;
    }
}
