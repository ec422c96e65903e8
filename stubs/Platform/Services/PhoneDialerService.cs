// Stands in for the Android head's PhoneDialerService (src/Droid/Services/PhoneDialerService.cs):
// prints the call it would place and the WhatsApp link it would open. There is no WhatsApp on this
// machine, so opening it fails as on a phone without it.
using System;
using System.Threading.Tasks;
using Zalraria.Services.PhoneDialer;

namespace Zalraria.Platform.Services
{
    public class PhoneDialerService : IPhoneDialerService
    {
        public static string LastNumber { get; private set; }

        public bool DoCall(string number)
        {
            LastNumber = number;
            Console.WriteLine($"[teléfono] llamando a {number}");
            return true;
        }

        public Task<bool> OpenWhatsApp(string number)
        {
            var prefilled = string.IsNullOrEmpty(AppSettings.Email) ? "" : $"Hola, mi correo es {AppSettings.Email} - ";
            Console.WriteLine($"[whatsapp] no instalado: whatsapp://send?phone={number}&text={prefilled}");
            return Task.FromResult(false);
        }
    }
}
