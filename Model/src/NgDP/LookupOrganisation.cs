/*
 * Carries an organisation lookup answer: its cvr, name, error text and contact points, with JSON
 * names mapped for Newtonsoft. A contact point can be listed once per contact group:
 * ExtractGroupRelatedContactPoints makes flat copies labelled by each group's Route, and
 * VisibleGroups collects VisibleNames from each group. Both depend on NgDpContactGroup walking its
 * Parent links upward.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Model.NgDP
{
    public class LookupOrganisation
    {
        public string Cvr { get; set; }
        public string Name { get; set; }
        public List<OrganisationContactPoint> OrganisationContactPoints { get; set; }

        /// <summary>
        /// Information about error
        /// </summary>
        public string InfoOnError { get; set; }
    }

    public class OrganisationContactPoint
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "memoSizeThresholdMB")]
        public double MemoSizeThresholdMB { get; set; }

        [JsonProperty(PropertyName = "allowedNumberOfAttachments")]
        public int AllowedNumberOfAttachments { get; set; }

        /// <summary>
        /// Nullable, so an absent "active" or "visible" stays null rather than becoming false.
        /// </summary>
        [JsonProperty(PropertyName = "active")]
        public bool? Active { get; set; }

        [JsonProperty(PropertyName = "visible")]
        public bool? Visible { get; set; }

        [JsonProperty(PropertyName = "contactGroups")]
        public List<NgDpContactGroup> ContactGroups { get; set; }

        /// <summary>
        /// Concat of the routes in the contact groups
        /// </summary>
        public string GroupConcatName { get; set; }

        /// <summary>
        /// Each group's visible name followed by its visible ancestors; never null.
        /// </summary>
        public List<string> VisibleGroups()
        {
            // Null or empty groups give an empty list.
            if (ContactGroups == null || ContactGroups.Count == 0) return new List<string>();
            return ContactGroups.SelectMany(g => g.VisibleNames()).ToList();
        }

        public List<OrganisationContactPoint> ExtractGroupRelatedContactPoints()
        {
            // Without groups the same instance is returned, not a copy.
            if (ContactGroups == null || ContactGroups.Count == 0) return new List<OrganisationContactPoint> { this };
            // A group "B" under a visible "A" routes to "A - B". With "A" hidden it routes to "B",
            // and with both hidden the empty route becomes a null GroupConcatName. Copies carry no
            // ContactGroups, so extracting from a copy returns only that copy.
            return ContactGroups
                .Select(g => g.Route())
                .Select(g => new OrganisationContactPoint
                {
                    Id = Id,
                    Name = Name,
                    Description = Description,
                    MemoSizeThresholdMB = MemoSizeThresholdMB,
                    AllowedNumberOfAttachments = AllowedNumberOfAttachments,
                    Active = Active,
                    Visible = Visible,
                    ContactGroups = null,
                    GroupConcatName = string.IsNullOrWhiteSpace(g) ? null : g
                }).ToList();
        }
    }
}
