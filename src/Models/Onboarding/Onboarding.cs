/*
 * Data shapes for onboarding and sign-up. They cover per-user progress metadata with a Visto flag
 * for each of six named videos, the account being built during sign-up, ordered step lists, and
 * country entries with calling codes. None of these types adds behaviour; all are plain properties
 * and fields.
 */
using System.Collections.Generic;
using Zalraria.Models.Signup;

namespace Zalraria.Models.Onboarding
{
    public class OnboardingMetadata
    {
        public bool Completo { get; set; }
        public bool Omitir { get; set; }
        public string Tipo { get; set; }
        public OnboardingVirtual Virtual { get; set; }
    }
    public class OnboardingVirtual
    {
        public OnboardingVideos Videos { get; set; }
    }
    /// <summary>
    /// One property per tutorial video. Each OnboardingVideo carries only its Visto flag, so a
    /// missing video object reads as null rather than false.
    /// </summary>
    public class OnboardingVideos
    {
        public OnboardingVideo como_comenzar { get; set; }
        public OnboardingVideo antes_de_viajar { get; set; }
        public OnboardingVideo como_arrancar { get; set; }
        public OnboardingVideo tips_de_manejo { get; set; }
        public OnboardingVideo como_estacionarte { get; set; }
        public OnboardingVideo como_terminar_tu_viaje { get; set; }
    }
    public class OnboardingVideo
    {
        public bool Visto { get; set; }
    }

    /// <summary>
    /// Holds the entered sign-up data together with a current OnboardingStep and an
    /// OnboardingListId.
    /// </summary>
    public class SignupAccount
    {
        public OnboardingStep OnboardingStep { get; set; }
        public int OnboardingListId { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string BirthDate { get; set; }
        public string CallingCode { get; set; }
        public string Phone { get; set; }
        public string SelectedMembership { get; set; }
        public string Sex { get; set; }
        public string CardType { get; set; }
        public string PaymentMethodType { get; set; }
        public string LastFourDigits { get; set; }
        public UserProfile Profile { get; set; }
        public string TrainingMethod { get; set; }
    }


    public class OnboardingList
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A public field rather than a property. Json.NET still reads and writes it, and the list
        /// order is the step order.
        /// </summary>
        public List<OnboardingStep> Sequence;
    }

    public class Country
    {
        public string Name { get; set; }
        public string NameSpanish { get; set; }
        public string CallingCode { get; set; }
        public string CountryCode3 { get; set; }
    }

    public class OnboardingStep
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Tag { get; set; }
        /// <summary>
        /// This is an int, while SignupStep.Required in the signup models is a bool. Values from
        /// the two types are not interchangeable.
        /// </summary>
        public int Required { get; set; }
    }
}
