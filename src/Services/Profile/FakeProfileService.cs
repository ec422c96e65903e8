/*
 * In-memory IProfileService that returns fixed sample data after short delays, without any network
 * access. Each read method starts from a new User built by GetUser, whose Profile is null, and
 * attaches a new Profile that fills only the section that call is about, so other profile fields
 * stay at their defaults. Nothing is stored between calls: writes either complete at once or throw
 * NotImplementedException, and each result is a new object the caller may change freely. Values
 * differ between calls, such as the membership id and booking limit.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using Zalraria.Services.Models;
using Zalraria.Models;
using Zalraria.Services.Request;
using Zalraria.Models.Onboarding;
using Zalraria.Services.Spreedly;
using System.Collections.Generic;

namespace Zalraria.Services.Profile
{
    public class FakeProfileService : IProfileService
    {
        /// <summary>
        /// There is no state to set up; every method builds its result from scratch.
        /// </summary>
        public FakeProfileService()
        {

        }

        public async Task<UserStatus> GetStatus()
        {
            // The 500 ms delay imitates network latency so that loading states in callers get
            // exercised.
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            // Reports a Ready user with no booking and no ride, so the app sees an idle account
            // every time.
            return new UserStatus
            {
                status = AvailableStatus.Ready,
                Booking = null,
                Ride = null,
                Message = ""
            };
        }

        public async Task<UserSettings> GetUserSettings()
        {
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            // TourCompleted is always true, whatever SaveTourCompleted was called with before.
            return new UserSettings {
                TourCompleted = true
            };
        }

        public Task SaveTourCompleted()
        {
            var url = "clientes/save_show_tour.json";
            // Finishes at once and records nothing.
            return Task.FromResult(true);
        }

        public async Task<User> GetUser()
        {
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            // A new User on every call with Profile null. The other getters rely on this to attach
            // their own profile section without seeing leftovers from earlier calls.
            return new User
            {
                AgreedWithLegalAgreement = true,
                ClientId = "{0}",
                Email = "cosmefulanitorocks111@example.com",
                FirstName = "Cosme",
                LastName = "Fulanito",
                Profile = null
            };
        }

        public async Task<User> GetUserProfile()
        {
            var user = await GetUser();
            // Only the personal and invoice section is filled. Payment, membership and history
            // members of this profile stay at their defaults.
            user.Profile = new UserProfile
            {
                Birthday = DateTime.Parse("12/12/90"),
                Sex = "M",
                InviteCode = "0",
                InviteCodeCount = 0,
                JoinedDate = DateTime.Parse("01/01/2016"),
                Phone = "5512345678",
                EmergencyContact = new EmergencyContact
                {
                    Name = "Mamá de Cosme Fulanito",
                    Phone = "5521345678",
                },
                InvoiceData = new UserAddress
                {
                    Name = "Duff Brewery Co.",
                    RFC = "XAXX000000AAA",
                    Address = "Calle Falsa 123",
                    Int = "",
                    Address2 = "Todo es mentira",
                    ZipCode = "00010",
                    City = "Milpa Alta",
                    State = "CDMX"
                }
            };
            return user;
        }

        public async Task<User> GetPaymentMethods()
        {
            var user = await GetUser();
            // Only billing data is filled here. The membership has Id 70 with BookingLimit 10,
            // unlike the Id 37 with limit 15 returned by GetMembershipDetails.
            user.Profile = new UserProfile
            {
                PaymentCycle = PaymentCycle.Monthly,
                RenewalDate = DateTime.Parse("12/12/18"),
                Membership = new Membership
                {
                    Id = 70,
                    Name = "Pro",
                    BookingLimit = 10
                },
                PaymentMethods = new List<PaymentMethod>
                {
                    new PaymentMethod
                    {
                        // Exactly one of the two cards is marked as default, the Visa credit card.
                        IsDefault = true,
                        Type = PaymentMethodType.CreditCard,
                        Properties = new PaymentMethodProperties { 
                            Brand = PaymentMethodBrand.Visa, 
                            DeviceFingerprint = "ohaiohaiohai", 
                            ExpirationMonth = "02", 
                            ExpirationYear = "20", 
                            LastFourDigits = "XXXX-3008", 
                            Token ="ohaiohaiohai" 
                        }
                    },
                    new PaymentMethod
                    {
                        IsDefault = false,
                        Type = PaymentMethodType.DebitCard,
                        Properties = new PaymentMethodProperties { 
                            Brand = PaymentMethodBrand.MasterCard, 
                            DeviceFingerprint = "iahoiahoiaho", 
                            ExpirationMonth = "05", 
                            ExpirationYear = "19", 
                            LastFourDigits = "XXXX-4015", 
                            Token ="iahoiahoiaho" 
                        }
                    },
                },
            };

            return user;
        }

        public async Task<User> GetEcocashHistory()
        {
            var user = await GetUser();
            // EcocashBalance is set directly at 105 and is not summed from the history, whose
            // amounts total 150 − 45 + 50 = 155.
            user.Profile = new UserProfile
            {
                EcocashBalance = 105,
                EcocashHistory = new List<Ecocash>
                {
                    new Ecocash
                    {
                        Concept = "Cumpleaños",
                        Amount = 150,
                        StartDate = new DateTime(2018, 2, 7),
                    },
                    new Ecocash
                    {
                        Concept = "Viaje",
                        Amount = -45,
                        StartDate = new DateTime(2018, 2, 7),
                    },
                    new Ecocash
                    {
                        Concept = "Referencia",
                        Amount = 50,
                        StartDate = new DateTime(2017, 12, 31),
                    },
                }
            };

            return user;
        }

        public async Task<User> GetRideHistory()
        {
            var user = await GetUser();
            // The two history entries are identical, Id 2 included, so a list keyed on Id sees the
            // same ride twice.
            user.Profile = new UserProfile
            {
                RideHistory = new List<Zalraria.Models.Ride>
                {
                    new Zalraria.Models.Ride
                    {
                        // Only the scooter's Number is set, and every other scooter property stays
                        // at its default.
                        Scooter = new MapFeature { Properties = new MapFeatureProperties { Number = 34 } },
                        StartDate = new DateTime(2018, 1, 28),
                        FinishDate = new DateTime(2018, 1, 28),
                        Distance = 1.4,
                        FromStation = new MapFeature { Properties = new MapFeatureProperties { Id = 25, Code = "CIE", Address = "Avenida Ejemplo 42" } },
                        ToDestination = new MapFeature { Properties = new MapFeatureProperties { Id = 25, Code = "CIE", Address = "Avenida Ejemplo 42" } },
                        TotalFare = 45,
                        Id = 2
                    },
                    new Zalraria.Models.Ride
                    {
                        Scooter = new MapFeature { Properties = new MapFeatureProperties { Number = 34 } },
                        StartDate = new DateTime(2018, 1, 28),
                        FinishDate = new DateTime(2018, 1, 28),
                        Distance = 1.4,
                        FromStation = new MapFeature { Properties = new MapFeatureProperties { Id = 25, Code = "CIE", Address = "Avenida Ejemplo 42" } },
                        ToDestination = new MapFeature { Properties = new MapFeatureProperties { Id = 25, Code = "CIE", Address = "Avenida Ejemplo 42" } },
                        TotalFare = 45,
                        Id = 2
                    }
                }
            };
            return user;
        }

        public async Task<Zalraria.Models.Ride> GetRideDetails(int rideId)
        {
            // rideId is ignored, and every id gets the same ride.
            await Task.Delay(TimeSpan.FromMilliseconds(500));

            var BrokenDownFare = new List<FareDetails>();
            // Builds three fare lines: "Concepto 0" with amount 0, "Concepto 1" with 1 and
            // "Concepto 2" with 2, for a breakdown total of 3. TotalFare is never set.
            for (var i = 0; i < 3; i++)
            {
                BrokenDownFare.Add(new FareDetails
                {
                    ConceptName = $"Concepto {i}",
                    ConceptAmount = i
                });
            }
            
            // A free-floating scooter with full power, taken from and returned to the same
            // charging station (Id 25). The start and finish times are 45 minutes apart.
            return new Zalraria.Models.Ride
            {
                Scooter = new MapFeature
                {
                    Type = MapFeatureType.FreeFloat,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<Location.ILocation> { new Location.LatLongLocation(19.4042324, -99.1808738) },
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 295,
                        Number = 34,
                        Power = 100,
                        Range = 49
                    }
                },
                StartDate = DateTime.Parse("2018/01/28 13:15:00"),
                FinishDate = DateTime.Parse("2018/01/28 14:00:00"),
                Distance = 1.4,
                PaymentMethodName = "****-3009",
                FromStation = new MapFeature
                {
                    Type = MapFeatureType.ChargingStation,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<Location.ILocation> { new Location.LatLongLocation(19.4022224, -99.1808738) },
                    },
                    Properties = new MapFeatureProperties { 
                        Id = 25, 
                        Code = "CIE", 
                        Name = "Ejemplo (HQ)", 
                        Address = "Avenida Ejemplo 42" , 
                        Description = "Oficinas" ,
                        Open = true,
                        Full = false,
                        EmptyDocks = 4,
                        OccupiedDocks = 2,
                        Geodata = null
                    }
                },
                ToDestination = new MapFeature
                {
                    Type = MapFeatureType.ChargingStation,
                    Geometry = new MapFeatureGeometry
                    {
                        Coordinates = new List<Location.ILocation> { new Location.LatLongLocation(19.4022224, -99.1808738) },
                    },
                    Properties = new MapFeatureProperties
                    {
                        Id = 25,
                        Code = "CIE",
                        Name = "Ejemplo (HQ)",
                        Address = "Avenida Ejemplo 42",
                        Description = "Oficinas",
                        Open = true,
                        Full = false,
                        EmptyDocks = 4,
                        OccupiedDocks = 2,
                        Geodata = null
                    }
                },
                BrokenDownFare = BrokenDownFare,
            };
        }

        public async Task<User> GetMembershipDetails()
        {
            var user = await GetUser();
            // Only the membership section is filled, with fixed pricing fields. The returned
            // object does no fare arithmetic.
            user.Profile = new UserProfile
            {
                Membership = new Membership
                {
                    Id = 37,
                    Name = "Pro",
                    RegistrationFee = 0,
                    MonthlyPayment = 199,
                    BookingFee = 0,
                    BookingLimit = 15,
                    Annuity = 0,
                    Overnight = 100,
                    AllDay = 250,
                    FirstBlockPrice = 15,
                    FirstBlockDuration = 30,
                    NormalBlockPrice = 1,
                    NormalBlockDuration = 1,
                    RushHourMultiplier = 1,
                }
            };
            return user;
        }

        public Task UpdateDeviceInfo()
        {
            // Finishes at once without reading or sending any device data.
            return Task.FromResult(true);
        }

        /// <summary>
        /// This and every member down to ChangeDefaultCard throw NotImplementedException, so any
        /// flow that reaches them against this service fails at the first call.
        /// </summary>
        public Task RegisterTrainingAction(TrainingActionRequest request)
        {
            throw new NotImplementedException();
        }

        public Task UploadIdentificationPhoto(string idType, string base64Image, OnboardingStep onboardingStep = null)
        {
            throw new NotImplementedException();
        }

        public Task<AccountResponse> SignUp(SignupAccount profile)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<Membership>> GetMemberships()
        {
            throw new NotImplementedException();
        }

        public Task UpdateSelectedMembershipAsync(int membershipId, OnboardingStep onboardingStep)
        {
            throw new NotImplementedException();
        }

        public Task<NeutrinoApiResponse> GetCardMetadata(string firstSixDigits)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<TrainingEvent>> GetTrainingEvents()
        {
            throw new NotImplementedException();
        }

        public Task<OnboardingList> GetCurrentOnboardingStepsList(bool onlyUserMissingSteps = false)
        {
            throw new NotImplementedException();
        }

        public Task AcceptLegalAgreement()
        {
            throw new NotImplementedException();
        }

        public Task AddCreditCardAsync(SpreedlyTransactionResponse.PaymentMethod card, NeutrinoApiResponse cardMetadata, OnboardingStep onboardingStep)
        {
            throw new NotImplementedException();
        }

        public Task GetVerificationCode()
        {
            throw new NotImplementedException();
        }

        public Task VerifyPhoneNumber(string code)
        {
            throw new NotImplementedException();
        }

        public Task<User> UpdateUserProfile(User user)
        {
            throw new NotImplementedException();
        }

        public Task UpdateUserPassword(string password, string passwordConfirmation)
        {
            throw new NotImplementedException();
        }

        public Task AddProfileCreditCard(SpreedlyTransactionResponse.PaymentMethod card, NeutrinoApiResponse cardMetadata)
        {
            throw new NotImplementedException();
        }

        public Task ChangeDefaultCard(string cardId)
        {
            throw new NotImplementedException();
        }

        public async Task<AppVersionResponse> GetAppVersionByChannel(ChannelAppUser channelUser)
        {
            // Uses a shorter 100 ms delay than the other fake reads.
            await Task.Delay(TimeSpan.FromMilliseconds(100));
            // Every channel gets 0.70.45 except Beta, which gets 0.92.20.
            var version = "0.70.45";
            if(channelUser == ChannelAppUser.Beta) {
                version = "0.92.20";
            }
            return new AppVersionResponse() {
                version = version
            };
        }

        public Task<bool> CheckNeedAppUpdate()
        {
            // Always reports that an update is needed, so code that gates on this result takes the
            // update path every time.
            return Task.FromResult(true);
        }

        public Task DeleteCreditCard(string cardId)
        {
            // Removes nothing: GetPaymentMethods still returns both cards afterwards.
            return Task.FromResult(true);
        }

        public Task ApprovePendingPayment()
        {
            // Finishes at once and approves nothing.
            return Task.FromResult(true);
        }

        public Task RedeemPromocode(string promocode)
        {
            // Promocode, recovery mail and popup calls throw NotImplementedException, like the
            // onboarding group above.
            throw new NotImplementedException();
        }

        public Task SendRecoverMail(string email)
        {
            throw new NotImplementedException();
        }

        public Task SaveDuploPopup()
        {
            throw new NotImplementedException();
        }
    }
}
