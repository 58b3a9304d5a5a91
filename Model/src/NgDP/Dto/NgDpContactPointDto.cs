namespace Model.NgDP.Dto
{
    /// <summary>
    /// Pairs a sender or reply contact point with its organisation's name and cvr for display.
    /// </summary>
    public class NgDpContactPointDto
    {
        private readonly string _orgName;
        private readonly string _cvr;
        private readonly NgDpContactPoint _contactPoint;

        /// <summary>
        /// contactPoint must not be null, because DisplayName reads it.
        /// </summary>
        public NgDpContactPointDto(string orgName, string cvr, NgDpContactPoint contactPoint)
        {
            _orgName = orgName;
            _cvr = cvr;
            _contactPoint = contactPoint;
        }

        public NgDpContactPoint Item => _contactPoint;
        public string OrgName => _orgName;
        public string Cvr => _cvr;

        /// <summary>
        /// The organisation-level entry, whose name or id is the cvr, shows as the main mailbox;
        /// others show the group path, when any, and the name, falling back to the id.
        /// </summary>
        public string DisplayName => _contactPoint.Name == _cvr || _contactPoint.ContactPointId == _cvr ? $"{_orgName ?? _cvr} - Hovedpostkasse" : $"{_orgName ?? _cvr} - {(string.IsNullOrWhiteSpace(_contactPoint.GroupConcatName) ? string.Empty : _contactPoint.GroupConcatName + " - ")}{_contactPoint.Name ?? _contactPoint.ContactPointId}";
    }
}
