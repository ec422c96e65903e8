/*
 * Sends the signup and account-creation steps to the server, each as a POST that returns a
 * ResponseCreateAccount. The three mobile-validation steps go to usuarios/sign.json with API-key
 * authentication. The account steps go to clientes/create_account.json. Each public method only
 * chooses the Step name, and the server tells the steps apart by that value.
 */
using Zalraria.Models.Signup;
using Zalraria.Services.Request;
using System.Threading.Tasks;

namespace Zalraria.Services.Signup
{

    public class SignupService : ISignupService
    {
        IRequestService _requestService;
        public SignupService(IRequestService requestService)
        {
            _requestService = requestService;
        }
        public async Task<ResponseCreateAccount> CheckMobileStatus(MobileValidationInfo mobileValidationInfo)
        {
            return await InvokeEndpointSignup("sign", mobileValidationInfo);
        }
        public async Task<ResponseCreateAccount> MobileNumberSignup(MobileValidationInfo mobileValidationInfo)
        {
            return await InvokeEndpointSignup("verify", mobileValidationInfo);
        }
        public async Task<ResponseCreateAccount> CheckVerificationCode(MobileValidationInfo mobileValidationInfo)
        {
            return await InvokeEndpointSignup("auth", mobileValidationInfo);
        }
        /// <summary>
        /// Builds a fresh SignupData holding only the step name and the caller's validation info.
        /// </summary>
        async Task<ResponseCreateAccount> InvokeEndpointSignup(string function, MobileValidationInfo mobileValidationInfo)
        {
            var requestSignup = new SignupData
            {
                Step = function,
                MobileValidation = mobileValidationInfo
            };
            var requestUri = "usuarios/sign.json";
            return await _requestService.PostAsync<SignupData, ResponseCreateAccount>(requestUri, requestSignup, AuthMethodType.ApiKey);
        }
        async Task<ResponseCreateAccount> InvokeEndpointCreateAccount(string function, SignupData request)
        {
            // The caller's SignupData object is changed, so after the call its Step holds the last
            // step sent.
            request.Step = function;
            var requestUri = "clientes/create_account.json";
            AuthMethodType authMethodType = AuthMethodType.Token;

            // Only the datos step, used by CreateAccount, is sent with the API key. Every other
            // step sends token authentication.
            if (function.Equals("datos"))
            {
                authMethodType = AuthMethodType.ApiKey;
            }

            return await _requestService.PostAsync<SignupData, ResponseCreateAccount>(requestUri, request, authMethodType);
        }
        public async Task<ResponseCreateAccount> CreateAccount(SignupData personalInfo)
        {
            return await InvokeEndpointCreateAccount("datos", personalInfo);
        }
        public async Task<ResponseCreateAccount> UpdateBirthDate(SignupData personalInfo)
        {
            return await InvokeEndpointCreateAccount("actualizar_perfil", personalInfo);
        }
        public async Task<ResponseCreateAccount> SaveDocumentsIdentification(SignupData identificationInfo)
        {
            return await InvokeEndpointCreateAccount("agregar_ids", identificationInfo);
        }
        public async Task<ResponseCreateAccount> SavePaymentMethod(SignupData paymentMethod)
        {
            return await InvokeEndpointCreateAccount("forma_pago", paymentMethod);
        }
    }
}
