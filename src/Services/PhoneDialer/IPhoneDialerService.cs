/*
 * Starts a phone call or opens WhatsApp for a number, reporting success as a bool.
 */
using System.Threading.Tasks;

namespace Zalraria.Services.PhoneDialer
{
    public interface IPhoneDialerService
    {
        bool DoCall(string number);
        Task<bool> OpenWhatsApp(string number);
    }
}
