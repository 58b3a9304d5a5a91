using System;
using Newtonsoft.Json;

namespace Model.Mitdk
{
	/// <summary>
	/// Mailbox subscription class
	/// </summary>
	public class MitdkMailboxSubscription
	{
		/// <summary>
		/// Unique subscription id
		/// </summary>
		[JsonProperty("id")]
		public Guid Id { get; set; }

		/// <summary>
		/// Optimistic locking concurrency version
		/// </summary>
		[JsonProperty("version")]
		public int Version { get; set; }

		/// <summary>
		/// Registration status
		/// (PUBLIC/PRIVATE)
		/// </summary>
		[JsonProperty("publicRegistrationStatus")]
		public string PublicRegistrationStatus { get; set; }

		/// <summary>
		/// When the subscription was created
		/// </summary>
		[JsonProperty("startTime")]
		public DateTime StartTime { get; set; }

	}
}
