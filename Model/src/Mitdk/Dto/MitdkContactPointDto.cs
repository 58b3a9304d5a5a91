/*
 * Wraps a contact point with its organisation name and cvr, read-only after construction, and
 * builds a display name from them.
 */
namespace Model.Mitdk.Dto
{
	public class MitdkContactPointDto
	{
		private readonly string _orgName;
		private readonly string _cvr;

		private readonly MitdkContactPoint _contactPoint;

		/// <summary>
		/// Arguments are stored as given; DisplayName reads the contact point, so it needs a
		/// non-null one.
		/// </summary>
		public MitdkContactPointDto(string orgName, string cvr, MitdkContactPoint contactPoint)
		{
			// The organisation name may be null; DisplayName then falls back to the cvr.
			_orgName = orgName;
			_cvr = cvr;
			_contactPoint = contactPoint;
		}

		/// <summary>
		/// ContactPoint
		/// </summary>
		public MitdkContactPoint Item => _contactPoint;

		/// <summary>
		/// OrgName
		/// </summary>
		public string OrgName => _orgName;

		/// <summary>
		/// Display name
		/// </summary>
		public string DisplayName => _contactPoint.Name == _cvr || _contactPoint.ContactPointId == _cvr ? $"{_orgName ?? _cvr} - Hovedpostkasse" : $"{_orgName ?? _cvr} - {(string.IsNullOrWhiteSpace(_contactPoint.GroupConcatName) ? string.Empty : _contactPoint.GroupConcatName + " - ")}{_contactPoint.Name ?? _contactPoint.ContactPointId}";

		/// <summary>
		/// Cvr of the contact point
		/// </summary>
		public string Cvr => _cvr;
	}
}
