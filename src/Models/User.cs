/*
 * User record with two helpers. Clone builds a copy with fresh Profile, EmergencyContact and
 * InvoiceData objects. Equals compares the same set of fields one by one. Clone requires Profile
 * and its two nested objects to be set, while Equals tolerates nulls through null-conditional
 * access.
 */
using System;

namespace Zalraria.Models
{
	public class User : IEquatable<User>
	{
		public string ClientId { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
		public bool AgreedWithLegalAgreement { get; set; }

		public UserProfile Profile { get; set; }

		/// <summary>
		/// Copies field by field. Profile, Profile.EmergencyContact and Profile.InvoiceData must be
		/// non-null, or a NullReferenceException is thrown. Members such as Membership,
		/// PaymentMethods and RideHistory are assigned as they are and are not rebuilt here.
		/// </summary>
		public User Clone()
			=> new User()
			{
				ClientId = this.ClientId,
				FirstName = this.FirstName,
				LastName = this.LastName,
				Email = this.Email,
				AgreedWithLegalAgreement = this.AgreedWithLegalAgreement,
				Profile = new UserProfile()
				{
					Birthday = this.Profile.Birthday,
					EcocashBalance = this.Profile.EcocashBalance,
					EcocashHistory = this.Profile.EcocashHistory,
					EmergencyContact = new EmergencyContact()
					{
						Name = this.Profile.EmergencyContact.Name,
						Phone = this.Profile.EmergencyContact.Phone
					},
					InviteCode = this.Profile.InviteCode,
					InviteCodeCount = this.Profile.InviteCodeCount,
					InvoiceData = new UserAddress()
					{
						Address = this.Profile.InvoiceData.Address,
						Address2 = this.Profile.InvoiceData.Address2,
						City = this.Profile.InvoiceData.City,
						Int = this.Profile.InvoiceData.Int,
						Name = this.Profile.InvoiceData.Name,
						RFC = this.Profile.InvoiceData.RFC,
						State = this.Profile.InvoiceData.State,
						ZipCode = this.Profile.InvoiceData.ZipCode
					},
					JoinedDate = this.Profile.JoinedDate,
					Membership = this.Profile.Membership,
					NumberVerified = this.Profile.NumberVerified,
					PaymentCycle = this.Profile.PaymentCycle,
					PaymentMethods = this.Profile.PaymentMethods,
					CallingCode = this.Profile.CallingCode,
					Phone = this.Profile.Phone,
					RenewalDate = this.Profile.RenewalDate,
					RideHistory = this.Profile.RideHistory,
					Sex = this.Profile.Sex
				}
			};
		
		/// <summary>
		/// Any field added to User or its profile must be added both here and in Clone, or copies
		/// and comparisons will ignore it.
		/// </summary>
		public bool Equals(User other)
		{
			// A null argument is never equal.
			if (other == null)
				return false;
			
			// Each pair is compared with its type's == operator. Through ?., a null Profile yields
			// null for every member, so two users that both lack a Profile match on all profile
			// terms. A null Profile against a set value such as Phone "555" gives null == "555",
			// which is false.
			return
				this.ClientId == other.ClientId &&
				this.FirstName == other.FirstName &&
				this.LastName == other.LastName &&
				this.Email == other.Email &&
				this.AgreedWithLegalAgreement == other.AgreedWithLegalAgreement &&
				this.Profile?.Birthday == other.Profile?.Birthday &&
				this.Profile?.EcocashBalance == other.Profile?.EcocashBalance &&
				this.Profile?.EcocashHistory == other.Profile?.EcocashHistory &&
				this.Profile?.InviteCode == other.Profile?.InviteCode &&
				this.Profile?.InviteCodeCount == other.Profile?.InviteCodeCount &&
				this.Profile?.JoinedDate == other.Profile?.JoinedDate &&
				this.Profile?.Membership == other.Profile?.Membership &&
				this.Profile?.NumberVerified == other.Profile?.NumberVerified &&
				this.Profile?.PaymentCycle == other.Profile?.PaymentCycle &&
				this.Profile?.PaymentMethods == other.Profile?.PaymentMethods &&
				this.Profile?.CallingCode == other.Profile?.CallingCode &&
				this.Profile?.Phone == other.Profile?.Phone &&
				this.Profile?.RenewalDate == other.Profile?.RenewalDate &&
				this.Profile?.RideHistory == other.Profile?.RideHistory &&
				this.Profile?.Sex == other.Profile?.Sex &&
				this.Profile?.EmergencyContact?.Name == other.Profile?.EmergencyContact?.Name &&
				this.Profile?.EmergencyContact?.Phone == other.Profile?.EmergencyContact?.Phone &&
				this.Profile?.InvoiceData?.Address == other.Profile?.InvoiceData?.Address &&
				this.Profile?.InvoiceData?.Address2 == other.Profile?.InvoiceData?.Address2 &&
				this.Profile?.InvoiceData?.City == other.Profile?.InvoiceData?.City &&
				this.Profile?.InvoiceData?.Int == other.Profile?.InvoiceData?.Int &&
				this.Profile?.InvoiceData?.Name == other.Profile?.InvoiceData?.Name &&
				this.Profile?.InvoiceData?.RFC == other.Profile?.InvoiceData?.RFC &&
				this.Profile?.InvoiceData?.State == other.Profile?.InvoiceData?.State &&
				this.Profile?.InvoiceData?.ZipCode == other.Profile?.InvoiceData?.ZipCode;
		}
	}
}
