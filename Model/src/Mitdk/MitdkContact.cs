using Newtonsoft.Json;
using System;

namespace Model.Mitdk
{
	/// <summary>
	/// Class for MITDK contact responses
	/// </summary>
	public class MitdkContact
	{
		/// <summary>
		/// The ID of the contact at MITDK
		/// </summary>
		[JsonProperty("id")]
		public Guid Id { get; set; }

		/// <summary>
		/// The version of the contact at MITDK (Optimistic locking concurrency)
		/// </summary>
		[JsonProperty("version")]
		public int Version { get; set; }

		/// <summary>
		/// The type of the contact at IXNEBEX
		/// (FREMMED/EMNE)
		/// </summary>
		[JsonProperty("type")]
		public string Type { get; set; }

		/// <summary>
		/// The transaction ID at MITDK.
		/// Traceability concern.
		/// </summary>
		[JsonProperty("transactionId")]
		public string TransactionId { get; set; }

		/// <summary>
		/// Cpr number matching the wayf login used to get the JWT.
		/// </summary>
		[JsonProperty("cprNumber")]
		public string CprNumber { get; set; }

		/// <summary>
		/// CVR number for the private journal owner. Should be the same as CPR number.
		/// </summary>
		[JsonProperty("cvrNumber")]
		public string CvrNumber { get; set; }

		/// <summary>
		/// NemSms subscription related to the contact
		/// </summary>
		[JsonProperty("nemSmsSubscription")]
		public MitdkNemSmsSubscription NemSmsSubscription { get; set; }

		/// <summary>
		/// MailboxSubscription subscription related to the contact
		/// </summary>
		[JsonProperty("mailboxSubscription")]
		public MitdkMailboxSubscription MailboxSubscription { get; set; }

		/// <summary>
		/// When the contact was last updated at IXNEBEX / MitDK
		/// </summary>
		[JsonProperty("lastUpdated")]
		public DateTime LastUpdated { get; set; }

		/// <summary>
		/// When the contact was first created at IXNEBEX / MitDK
		/// </summary>
		[JsonProperty("createdDate")]
		public DateTime CreatedDate { get; set; }

		/// <summary>
		/// True if the profile is not owned by cpr (NEM ID).
		/// </summary>
		[JsonProperty("eligibleForVoluntaryRegistration")]
		public bool EligibleForVoluntaryRegistration { get; set; }

		/// <summary>
		/// Information regarding why profile is not active.
		/// </summary>
		[JsonProperty("infoOnError")]
		public string InfoOnError { get; set; }

	}
}
