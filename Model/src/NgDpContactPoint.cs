using System.Collections.Generic;
using System.Linq;

namespace Model
{
    /// <summary>
    /// Digital post contact point of one of the sender's organisations (an object that can be sent
    /// from).
    /// </summary>
    public class NgDpContactPoint
    {
        /// <summary>
        /// ID of the contact point; the organisation-level entry carries the organisation's CVR.
        /// </summary>
        public string ContactPointId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Mail address of the secure mailbox that sends from this contact point.
        /// </summary>
        public string SecureMailBoxMailAddress { get; set; }

        /// <summary>
        /// May be null; ExtractGroupRelatedContactPoints then returns this instance unchanged.
        /// </summary>
        public List<NgDpContactGroup> ContactGroups { get; set; }

        /// <summary>
        /// View related property: the group path of a copy made by ExtractGroupRelatedContactPoints.
        /// </summary>
        public string GroupConcatName { get; set; }

        /// <summary>
        /// One copy per contact group, each named by its group path; copies carry no ContactGroups,
        /// and an empty path becomes a null GroupConcatName.
        /// </summary>
        public List<NgDpContactPoint> ExtractGroupRelatedContactPoints()
        {
            if (ContactGroups == null || ContactGroups.Count == 0) return new List<NgDpContactPoint> { this };
            return ContactGroups
                .Select(g => g.Route())
                .Select(g => new NgDpContactPoint
                {
                    ContactPointId = ContactPointId,
                    Name = Name,
                    SecureMailBoxMailAddress = SecureMailBoxMailAddress,
                    ContactGroups = null,
                    GroupConcatName = string.IsNullOrWhiteSpace(g) ? null : g
                }).ToList();
        }

        /// <summary>
        /// Every visible group name of this contact point, ancestors included; never null.
        /// </summary>
        public List<string> GetAllGroupNames()
        {
            if (ContactGroups == null || ContactGroups.Count == 0) return new List<string>();
            return ContactGroups.SelectMany(g => g.VisibleNames()).ToList();
        }
    }
}
