/*
 * Pricing and limits of a membership plan as plain settable values: prices are float, and block
 * durations and the booking limit are int. No logic or JSON mapping is defined here.
 */
namespace Zalraria.Models
{
	public class Membership
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public float RegistrationFee { get; set; }
		public float MonthlyPayment { get; set; }
		public float BookingFee { get; set; }
		public int BookingLimit { get; set; }
		public float Annuity { get; set; }
		public float Overnight { get; set; }
		public float AllDay { get; set; }
		public float FirstBlockPrice { get; set; }
		public int FirstBlockDuration { get; set; }
		public float NormalBlockPrice { get; set; }
		public int NormalBlockDuration { get; set; }
		public float RushHourMultiplier { get; set; }
	}
}
