using Dk.Digst.Digital.Post.Memolib.Model;

namespace Model.NgDP.Dto
{
    /// <summary>
    /// Wraps a chosen contact point with the recipient identifier, its contact group and
    /// organisation name, a notification flag and an optional label.
    /// </summary>
    public class ContactPointWrapperDto
    {
        private readonly ContactPoint _contactPoint;
        private readonly string _contactGroup;
        private readonly string _cvrOrCpr;
        private readonly string _organizationName;
        private readonly bool _supportsNotification;
        private readonly string _alternativeDisplayName;

        public ContactPointWrapperDto(ContactPoint contactPoint, string contactGroup, string cvrOrCpr, string organizationName = null, bool supportsNotification = false, string alternativeDisplayName = null)
        {
            _contactPoint = contactPoint;
            _contactGroup = contactGroup;
            _cvrOrCpr = cvrOrCpr;
            _organizationName = organizationName;
            _supportsNotification = supportsNotification;
            _alternativeDisplayName = alternativeDisplayName;
        }

        public ContactPoint Item => _contactPoint;
        public string ContactGroup => _contactGroup;
        public bool SupportsNotificateion => _supportsNotification;
        public string Id => _cvrOrCpr;

        /// <summary>
        /// A non-blank alternative name wins; otherwise the identifier is followed by the
        /// organisation name and contact group when present, then the label, falling back to the
        /// contact point ID.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_alternativeDisplayName)) return _alternativeDisplayName;
                var prefix = _cvrOrCpr + (string.IsNullOrWhiteSpace(_organizationName) ? "" : " - " + _organizationName);
                if (_contactPoint != null) return $"{prefix}{(string.IsNullOrWhiteSpace(_contactGroup) ? "" : " - " + _contactGroup)} - {(_contactPoint.label ?? _contactPoint.contactPointID)}";
                // A 10-character identifier gets no suffix; any other length is marked as having
                // no contact point.
                return prefix + (_cvrOrCpr.Length == 10 ? "" : " - Ingen kontaktpunkt");
            }
        }
    }
}
