using System;
using Newtonsoft.Json;

namespace Model.Mitdk
{
	/// <summary>
	/// Nem sms subscription class
	/// </summary>
	public class MitdkNemSmsSubscription
	{
		/// <summary>
		/// Subscription id
		/// </summary>
		[JsonProperty("id")]
		public Guid Id { get; set; }
		
		/// <summary>
		/// Optimistic locking concurrency version
		/// </summary>
		[JsonProperty("version")]
		public int Version { get; set; }

		/// <summary>
		/// The mobile number used for nemsms
		/// </summary>
		[JsonProperty("mobileNumber")]
		public string MobileNumber { get; set; }

		/// <summary>
		/// When the mobile number was verified
		/// </summary>
		[JsonProperty("verificationTime")]
		public DateTime VerificationTime { get; set; }

		/// <summary>
		/// When the mobile number was confirmed
		/// </summary>
		[JsonProperty("confirmedDateTime")]
		public DateTime ConfirmedDateTime { get; set; }

	}
}
