using Dk.Digst.Digital.Post.Memolib.Model;

namespace Model.Mitdk.Dto
{
	/// <summary>
	/// Contact point for messages (contains the cpr or cvr, and optional organization name, info about whether the notification can be used, and a potential display name)
	/// </summary>
	public class MitdkContactPointWrapperDto
	{
		private readonly ContactPoint _contactPoint;
		private readonly string _cvrOrCpr;
		private readonly string _organizationName;
		private readonly bool _supportsNotification;
		private readonly string _alternativeDisplayName;
		private readonly string _contactGroup;

		/// <summary>
		/// Contact point
		/// </summary>
		/// <param name="contactPoint"></param>
		/// <param name="contactGroup"></param>
		/// <param name="cvrOrCpr"></param>
		/// <param name="organizationName"></param>
		/// <param name="supportsNotification"></param>
		/// <param name="alternativeDisplayName"></param>
		public MitdkContactPointWrapperDto(ContactPoint contactPoint, string contactGroup, string cvrOrCpr, string organizationName, bool supportsNotification, string alternativeDisplayName = null)
		{
			_contactPoint = contactPoint;
			_cvrOrCpr = cvrOrCpr;
			_organizationName = organizationName;
			_supportsNotification = supportsNotification;
			_alternativeDisplayName = alternativeDisplayName;
			_contactGroup = contactGroup;
		}

		/// <summary>
		/// ContactPoint
		/// (null if the wrapped object is a cpr reply)
		/// </summary>
		public ContactPoint Item => _contactPoint;

		/// <summary>
		/// Name of the contact group (probably a location)
		/// (null if the wrapped object is a cpr reply, or not contact group at all)
		/// </summary>
		public string ContactGroup => _contactGroup;

		/// <summary>
		/// Notification supported
		/// </summary>
		public bool SupportsNotificateion => _supportsNotification;

		/// <summary>
		/// Cvr or cpr number
		/// </summary>
		public string Id => _cvrOrCpr;

		/// <summary>
		/// Display name
		/// </summary>
		public string DisplayName
		{
			// A non-blank alternative name always wins over the composed one.
			get
			{
				if (!string.IsNullOrWhiteSpace(_alternativeDisplayName))
					return _alternativeDisplayName;

				// With a contact point the result is "id - org - group - label", with empty parts
				// left out, and contactPointID used when label is null. Without one, a
				// non-10-character id gets " - Hovedpostkasse"; that branch throws when _cvrOrCpr
				// is null.
				return _contactPoint != null 
					? $"{_cvrOrCpr}{(string.IsNullOrWhiteSpace(_organizationName) ? "" : " - " + _organizationName )}{(string.IsNullOrWhiteSpace(_contactGroup) ? "" : " - " + _contactGroup )} - {_contactPoint.label ?? _contactPoint.contactPointID}"
					: $"{_cvrOrCpr}{(string.IsNullOrWhiteSpace(_organizationName) ? "" : " - " + _organizationName )}{(_cvrOrCpr.Length == 10 ? "" : " - Hovedpostkasse")}";
			}
		}
	}
}
