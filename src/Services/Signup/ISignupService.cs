/*
 * Declares the mobile sign-up steps, each returning ResponseCreateAccount. The first three take
 * MobileValidationInfo to check the number's status, register it and verify the code. The rest
 * take SignupData for account creation, birth date, payment method and identity documents.
 */
using Zalraria.Models.Signup;
using System.Threading.Tasks;

namespace Zalraria.Services.Signup
{
    public interface ISignupService
    {
        Task<ResponseCreateAccount> CheckMobileStatus(MobileValidationInfo mobileValidationData);
        Task<ResponseCreateAccount> MobileNumberSignup(MobileValidationInfo mobileValidationData);
        Task<ResponseCreateAccount> CheckVerificationCode(MobileValidationInfo mobileValidationData);
        Task<ResponseCreateAccount> CreateAccount(SignupData personalInfo);
        Task<ResponseCreateAccount> UpdateBirthDate(SignupData personalInfo);
        Task<ResponseCreateAccount> SavePaymentMethod(SignupData paymentMethods);
        Task<ResponseCreateAccount> SaveDocumentsIdentification(SignupData identificacionInfo);
    }
}
