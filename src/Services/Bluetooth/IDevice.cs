/*
 * Wraps a named Bluetooth device around its platform object and records whether the last
 * connection succeeded, with its error text.
 */
using System.Threading.Tasks;

namespace Zalraria.Services.Bluetooth
{
    public interface IDevice
    {
        string Name { get; }
        object NativeDevice { get; }

        bool LastConnectionWasSuccessful { get; set; }
        string LastConnectionErrorMessage { get; set; }
        Task WriteCharacteristicAsync();
    }
}
