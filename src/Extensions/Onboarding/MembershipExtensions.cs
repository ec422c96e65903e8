/*
 * Formats membership costs as dollar strings. A zero or negative cost shows "NA", and a zero or
 * negative booking fee shows "Ilimitadas".
 */
using Zalraria.Models;

namespace Zalraria.Extensions.Onboarding
{
    public static class MembershipExtensions
    {
        public static string GetDisplayOvernight(this Membership mbsp)
        {
            return GetDisplayNotApplicableCost(mbsp.Overnight);
        }
        public static string GetDisplayAllDay(this Membership mbsp)
        {
            return GetDisplayNotApplicableCost(mbsp.AllDay);
        }

        public static string GetDisplayMonthlyPayment(this Membership mbsp)
        {
            return GetDisplayNotApplicableCost(mbsp.MonthlyPayment);
        }

        public static string GetDisplayBookingFee(this Membership mbsp)
        {
            if (mbsp.BookingFee <= 0f)
                return "Ilimitadas";

            // The float uses default formatting with no fixed decimals, so 49.5 gives "$49.5".
            return $"${mbsp.BookingFee}";
        }

        /// <summary>
        /// For example, 0 gives "NA" and 120 gives "$120".
        /// </summary>
        private static string GetDisplayNotApplicableCost(float value)
        {
            if (value <= 0)
                return "NA";

            return $"${value}";
        }
    }
}
