using Dk.Digst.Digital.Post.Memolib.Model;

namespace Model.NgDP.Dto
{
    /// <summary>
    /// Wraps a chosen contact point with the recipient identifier, a notification flag and an
    /// optional label.
    /// </summary>
    public class ContactPointDto
    {
        private readonly ContactPoint _contactPoint;
        private readonly string _cvrOrCpr;
        private readonly bool _supportsNotification;
        private readonly string _alternativeDisplayName;

        public ContactPointDto(ContactPoint contactPoint, string cvrOrCpr, bool supportsNotification, string alternativeDisplayName = null)
        {
            _contactPoint = contactPoint;
            _cvrOrCpr = cvrOrCpr;
            _supportsNotification = supportsNotification;
            _alternativeDisplayName = alternativeDisplayName;
        }

        public ContactPoint Item => _contactPoint;
        public bool SupportsNotificateion => _supportsNotification;
        public string Id => _cvrOrCpr;

        /// <summary>
        /// A non-blank alternative name wins; otherwise the label, falling back to the contact
        /// point ID, follows the identifier.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_alternativeDisplayName)) return _alternativeDisplayName;
                if (_contactPoint != null) return $"{_cvrOrCpr} - {(_contactPoint.label ?? _contactPoint.contactPointID)}";
                // A 10-character identifier gets no suffix; any other length is marked as having
                // no contact point.
                return _cvrOrCpr + (_cvrOrCpr.Length == 10 ? "" : " - Ingen kontaktpunkt");
            }
        }
    }
}
