/*
 * Booking record tying a scooter feature and a starting station feature to a start date.
 */
using System;

namespace Zalraria.Models
{
	public class Booking
	{
		public int Id { get; set; }

		public MapFeature Scooter { get; set; }
		public MapFeature FromStation { get; set; }

		public DateTime FromDate { get; set; }
	}
}
