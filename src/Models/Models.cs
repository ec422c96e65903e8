/*
 * Plain data models for rides, fares, user status and settings, profiles, payments, rewards and
 * related app data, mostly filled by Json.NET. StatusInfo bundles a UserStatus with user-level and
 * app-wide settings, and UserStatus in turn carries the current booking, ride and profile.
 * UserProfile adds an error callback that tolerates a bad birthday value. RewardsCategoryValue
 * pairs its raw totals with formatted strings for display.
 */
using Zalraria.Models.Mapbox;
using Zalraria.Services;
using Zalraria.Services.JsonConverters;
using Zalraria.Services.Models;
using Zalraria.Services.Mapbox;
using Zalraria.Services.Request;
using Zalraria.Services.Location;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Zalraria.Models
{
    /// <summary>
    /// One trip: the scooter, the start and end features, the times, the rating and the fare.
    /// BrokenDownFare lists named amounts next to TotalFare.
    /// </summary>
    public class Ride
    {
        public int Id { get; set; }
        public MapFeature Scooter { get; set; }
        public double Distance { get; set; }
        public MapFeature FromStation { get; set; }
        public MapFeature ToDestination { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
        public string MapUri { get; set; }
        public int Rating { get; set; }
        public double TotalFare { get; set; }
        public List<FareDetails> BrokenDownFare { get; set; }
        public string PaymentMethodName { get; set; }
    }

    public class FareDetails
    {
        public string ConceptName { get; set; }
        public double ConceptAmount { get; set; }
    }

    public class Ecocash
    {
        public DateTime StartDate { get; set; }
        public string Concept { get; set; }
        public int Amount { get; set; }
    }

    /// <summary>
    /// An observable list of untyped items tagged with a date, so each instance can be bound as one
    /// dated group.
    /// </summary>
    public class GroupedEcocash : ObservableCollection<object>
    {
        public DateTime eventDate { get; set; }
    }

    public class StatusInfo
    {
        public UserStatus Status { get; set; }
        public UserSettings UserSettings { get; set; }
        public AppGlobalSettings AppGlobalSettings { get; set; }
    }

    public class UserStatus
    {
        public AvailableStatus status { get; set; }

        /// <summary>
        /// Json.NET keeps these initial values when the payload omits the members. Message then
        /// stays empty rather than null, and RideCount stays -1.
        /// </summary>
        public string Message { get; set; } = string.Empty;

        public int RideCount { get; set; } = -1;

        public Booking Booking { get; set; }

        public Ride Ride { get; set; }

        public UserProfile UserProfile { get; set; }
    }

    public class UserSettings
    {
        public bool NumberVerified { get; set; }

        public bool TourCompleted { get; set; }

        public bool TourOnRideCompleted { get; set; }

        public bool CanUseDuplo { get; set; }

        public int CountDuploRides { get; set; }

        public bool ShowDuploPopup { get; set; }

        public bool AskedToReviewOnAppStore { get; set; }

        public string UpdateRewards { get; set; }

        public RewardsCategoryValue RewardsCategoryValue { get; set; }

        public bool FeatureCameraViewEnabledUser { get; set; }
    }
    /// <summary>
    /// Settings kept beside the per-user UserSettings in StatusInfo. LatestAppVersion stays empty
    /// rather than null when omitted.
    /// </summary>
    public class AppGlobalSettings
    {
        public string LatestAppVersion { get; set; } = string.Empty;

        public bool ShowFeatureRewards { get; set; }

        public bool ShouldTrackPushNotificationsFeature { get; set; }

        public bool FeatureCameraViewEnabledGlobal { get; set; }

        public bool ShouldRemoveProMembershipReferences { get; set; }

        public bool ActiveSession { get; set; }
    }

    public class PaymentMethod
    {
        public bool IsDefault { get; set; }

        public PaymentMethodType Type { get; set; }

        public PaymentMethodProperties Properties { get; set; }
    }
    /// <summary>
    /// The user's profile as read from JSON: balances, histories, membership, payment methods,
    /// invoice address and contact data.
    /// </summary>
    public class UserProfile
    {
        public DateTime Birthday { get; set; }

        public int EcocashBalance { get; set; }

        public List<Ecocash> EcocashHistory { get; set; }

        public EmergencyContact EmergencyContact { get; set; }

        public string Sex { get; set; }

        public string InviteCode { get; set; }

        public int InviteCodeCount { get; set; }

        public UserAddress InvoiceData { get; set; }

        public DateTime JoinedDate { get; set; }

        public Membership Membership { get; set; }

        public bool NumberVerified { get; set; }

        public PaymentCycle PaymentCycle { get; set; }

        public List<PaymentMethod> PaymentMethods { get; set; }

        public string CallingCode { get; set; }

        public string Phone { get; set; }

        public DateTime RenewalDate { get; set; }

        public List<Ride> RideHistory { get; set; }

        public bool PaypalEnabled { get; set; }

        public string AccountPaypal { get; set; }


        /// <summary>
        /// Json.NET calls this when reading a member of this object fails. A failure on the member
        /// named exactly "birthday" is marked handled, so reading continues and Birthday keeps its
        /// default DateTime. Any other failure is written to the console and left unhandled, so it
        /// still propagates.
        /// </summary>
        [OnError]
        internal void OnError(StreamingContext context, ErrorContext errorContext)
        {
            if (errorContext.Member.ToString().Equals("birthday"))
            {
                errorContext.Handled = true;
            }
            else
            {
                // Logs the message, stack trace, failing member, the object being filled and the
                // JSON path.
                Console.WriteLine($"error: {errorContext.Error.Message}");
                Console.WriteLine($"error: {errorContext.Error.StackTrace}");
                Console.WriteLine($"member donde ocurrio error: {errorContext.Member.ToString()}");
                Console.WriteLine($"originalObject donde ocurrio error: {errorContext.OriginalObject.ToString()}");
                Console.WriteLine($"path donde ocurrio el error: {errorContext.Path}");
            }
        }
    }


    public class EmergencyContact
    {
        public string Name { get; set; }

        public string Phone { get; set; }
    }
    /// <summary>
    /// StartTime is nullable, so an event may have no time. ReservedSpots and TotalSpots are
    /// separate counts and nothing here checks one against the other.
    /// </summary>
    public class TrainingEvent
    {
        public int id { get; set; }

        public DateTime? StartTime { get; set; }

        public int ReservedSpots { get; set; }

        public int TotalSpots { get; set; }

        public string Instructor { get; set; }

        public TrainingVenue Venue { get; set; }
    }

    public static class TutorialVideos
    {
        /// <summary>
        /// Entries in VideoUrlList are file names relative to this base, so appending one gives a
        /// full video address.
        /// </summary>
        public static string VideoBaseUrl = "https://storage.googleapis.com/zalraria_app/videos/";
        /// <summary>
        /// VideoUrlList and VideoTitleList are parallel: the same index in each describes the same
        /// video. Both must therefore keep six entries in matching order.
        /// </summary>
        public static List<string> VideoUrlList = new List<string> { "01_bienvenido.mp4", "02_comenzar.mp4", "03_arrancar.mp4", "04_tips.mp4", "05_estacionar.mp4", "06_terminar.mp4" };
        public static List<string> VideoTitleList = new List<string> { "Cómo comenzar", "Antes de viajar", "Para arrancar", "Tips de manejo", "Cómo estacionarte", "Cómo terminar viaje" };	
    }
    
    /// <summary>
    /// Plain fields holding a timestamp with a request's base URL, endpoint, query, payload,
    /// expected result Type, auth method and request method.
    /// </summary>
    public class QueuedRequest
    {
        public DateTime DateTime;
        public string BaseUrl;
        public string Endpoint;
        public string Query;
        public ScooterControllerRequest Data;
        public Type ResultType;
        public AuthMethodType AuthMethod;
        public RequestMethod Method;
    }

    /// <summary>
    /// Pairs one polygon feature with a sequence of dock features. Docks is an IEnumerable, so if
    /// it holds a deferred query, that query runs again on each enumeration.
    /// </summary>
    public class ParkingDocks
    {
        public MapFeature Polygon;
        public IEnumerable<Feature> Docks;
    }

    /// <summary>
    /// Pairs a display label with a Type and an untyped parameter object.
    /// </summary>
    public class MenuOption
    {
        public string DisplayName{get;set;}

        public Type TargetType{get;set;}

        public object Params{get;set;}
    }

    public class WebViewParams
    {       
        public string Title{get;set;}

        public string Url{get;set;}

        public bool ActionsVisible{get;set;}
    }

    public class RewardsCategoryValue
    {
        public double Co2{get;set;}

        public double Time{get;set;}

        public double Money{get;set;}

        public double Rides{get;set;}

        /// <summary>
        /// Uses group separators, two decimals and at least one integer digit, formatted in the
        /// current culture. Under en-US, 1234.5 gives "1,234.50" and 0 gives "0.00".
        /// </summary>
        public string Co2ToString => this.Co2.ToString("###,###,##0.00");

        /// <summary>
        /// Has no decimals, so values round: 1234.6 gives "1,235".
        /// </summary>
        public string TimeToString => this.Time.ToString("###,###,##0");

        /// <summary>
        /// Same pattern with a literal "$ " prefix: 1234.5 gives "$ 1,234.50".
        /// </summary>
        public string MoneyToString => this.Money.ToString("$ ###,###,##0.00");

        public string RidesToString => this.Rides.ToString("###,###,##0");
    }

    public class PaymentMethodProperties
    {
        public string Id { get; set; }
        public PaymentMethodBrand Brand { get; set; }
        public string DeviceFingerprint { get; set; }
        public string ExpirationMonth { get; set; }
        public string ExpirationYear { get; set; }
        public string LastFourDigits { get; set; }
        public string Token { get; set; }
    }

    public class UserAddress
    {
        public string Name { get; set; }
        public string RFC { get; set; }
        public string Address { get; set; }
        public string Int { get; set; }
        public string Address2 { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
    }

    public class TrainingVenue
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class Reward
    {
        public int Id { get; set; }
        public string Category { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string IconOriginal { get; set; }
        public string TextLocked { get; set; }
        public string TextUnlocked { get; set; }
        public bool IsUnlocked { get; set; }
        public bool IsDeleted { get; set; }
    }
}
