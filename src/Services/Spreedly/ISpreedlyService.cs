/*
 * Sends a payment-method request to Spreedly and returns its transaction response.
 */
using System.Threading.Tasks;

namespace Zalraria.Services.Spreedly
{
    public interface ISpreedlyService
    {
        Task<SpreedlyTransactionResponse> AddPaymentMethodAsync(SpreedlyPaymentMethodRequest request);
    }
}
