/*
 * Simulates the signup backend with canned responses. Every response reports Success as true. Each
 * method waits two seconds first, except CheckMobileStatus for the recognized mobile number. A few
 * methods pick a scripted branch from the input: the mobile number, the verification code or the
 * payment type. The signup steps (mobile status, code check, account creation, documents, payment
 * and birth date) can be called in any order, because no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalraria.Models;
using Zalraria.Models.Signup;
using Zalraria.Services.Signup;

namespace Zalraria.Services.Signup
{
    public class FakeSignupService : ISignupService
    {
        /// <summary>
        /// Passed to Task.Delay, so the unit is milliseconds: 2000 means a two-second wait.
        /// </summary>
        private const int DELAY_MILLISECONDS = 2000;

        public FakeSignupService()
        {
        }

        /// <summary>
        /// The recognized number returns REGISTER_COMPLETED at once, skipping the delay. Any other
        /// number waits and gets REGISTER_NEW.
        /// </summary>
        public async Task<ResponseCreateAccount> CheckMobileStatus(MobileValidationInfo mobileValidationData)
        {
            if(mobileValidationData.MobileNumber == "5509999999")
            {
                return new ResponseCreateAccount()
                {
                    Success = true,
                    ErrorMessage = string.Empty,
                    SignupData = new SignupData()
                    {
                        MobileValidation = new MobileValidationInfo()
                        {
                            Status = "REGISTER_COMPLETED"
                        }
                    }
                };
            }

            await Task.Delay(DELAY_MILLISECONDS);
            return new ResponseCreateAccount()
            {
                Success = true,
                ErrorMessage = string.Empty,
                SignupData = new SignupData()
                {
                    MobileValidation = new MobileValidationInfo()
                    {
                        Status = "REGISTER_NEW"
                    }
                }
            };
        }

        /// <summary>
        /// Ignores its input and reports success without SignupData.
        /// </summary>
        public async Task<ResponseCreateAccount> MobileNumberSignup(MobileValidationInfo mobileValidationData)
        {
            await Task.Delay(DELAY_MILLISECONDS);
            return new ResponseCreateAccount()
            {
                Success = true,
            };
        }

        /// <summary>
        /// Only the recognized number together with that code yields REGISTER_COMPLETED. Any other
        /// pair, including that number with a wrong code, gets four incomplete steps and no
        /// MobileValidation status.
        /// </summary>
        public async Task<ResponseCreateAccount> CheckVerificationCode(MobileValidationInfo mobileValidationData)
        {
            await Task.Delay(DELAY_MILLISECONDS);
            if (mobileValidationData.MobileNumber == "5509999999" && mobileValidationData.VerificationCode == "1347")
            {
                return new ResponseCreateAccount()
                {
                    Success = true,
                    SignupData = new SignupData()
                    {
                        MobileValidation = new MobileValidationInfo()
                        {
                            Status = "REGISTER_COMPLETED"
                        }
                    }
                };
            }

            return new ResponseCreateAccount()
            {
                Success = true,
                ErrorMessage = string.Empty,
                SignupData = new SignupData()
                {
                    SignupSteps = new List<SignupStep>()
                    {
                            new SignupStep(){
                            // Only this first step, tagged datos, is marked Required; the other
                            // three are optional and have empty names.
                            Id=1,
                            Name="Ingresa tus datos",
                            Required=true,
                            Tag="datos",
                            Completed=false

                         },
                        new SignupStep(){
                            Id=58,
                            Name="",
                            Required=false,
                            Tag="actualizar_perfil",
                            Completed=false

                         },          new SignupStep(){
                            Id=32,
                            Name="",
                            Required=false,
                            Tag="agregar_ids",
                            Completed=false

                         },
                        new SignupStep(){
                            Id=42,
                            Name="",
                            Required=false,
                            Tag="forma_pago",
                            Completed=false
                          }


                        }
                }
            };
        }

        /// <summary>
        /// Returns a fixed auth token and client id with a booking limit of 10, whatever data is
        /// submitted.
        /// </summary>
        public async Task<ResponseCreateAccount> CreateAccount(SignupData personalInfo)
        {
            await Task.Delay(DELAY_MILLISECONDS);
            return new ResponseCreateAccount()
            {
                Success = true,
                ErrorMessage = string.Empty,
                SignupData = new SignupData()
                {
                    TokenAuth = "asdlajdfajhsdiuasdlfasjdhfladsj",
                    ProfileInfo = new ProfileInfo()
                    {
                        ClientId = "2393983-123ja-123s-1233-adlhadksjsh",
                        Membership = new Membership()
                        {
                            BookingLimit = 10
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Ignores the identification data and returns only the success flag.
        /// </summary>
        public async Task<ResponseCreateAccount> SaveDocumentsIdentification(SignupData identificacionInfo)
        {
            await Task.Delay(DELAY_MILLISECONDS);
            return new ResponseCreateAccount()
            {
                Success = true
            };
        }

        public async Task<ResponseCreateAccount> SavePaymentMethod(SignupData paymentMethods)
        {
            await Task.Delay(DELAY_MILLISECONDS);
            // Only the oxxopay type gets reference data back. paymentMethods.PaymentMethod must
            // not be null, or this comparison throws.
            if (paymentMethods.PaymentMethod.Type == "oxxopay")
            {
                return new ResponseCreateAccount()
                {
                    Success = true,
                    ErrorMessage = string.Empty,
                    SignupData = new SignupData()
                    {
                        PaymentMethod = new Zalraria.Models.Signup.PaymentMethod()
                        {
                            OxxoPay = new OxxoPayData()
                            {
                                Reference = "3212391238382897",
                                ExpirationDate = Convert.ToDateTime("2019-03-22 13:50:59")
                            }
                        }
                    }
                };
            }

            // Any other payment type gets a bare success without SignupData.
            return new ResponseCreateAccount()
            {
                Success = true,
            };
        }

        /// <summary>
        /// Like SaveDocumentsIdentification, this ignores the submitted data and succeeds after the
        /// delay.
        /// </summary>
        public async Task<ResponseCreateAccount> UpdateBirthDate(SignupData personalInfo)
        {
            await Task.Delay(DELAY_MILLISECONDS);
            return new ResponseCreateAccount()
            {
                Success = true
            };
        }
    }
}
