using Xamarin.Essentials;

namespace Zalraria.ViewModels.Promotions
{
    public partial class WinEcocashViewModel
    {
        /// <summary>
        /// Opens the system share sheet with the invitation text followed by the user's invite code.
        /// </summary>
        async void ExecuteShareInviteCode()
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Title = "Viajes gratis",
                Text = ShareMessageText + AppSettings.InviteCode
            });
        }
    }
}
