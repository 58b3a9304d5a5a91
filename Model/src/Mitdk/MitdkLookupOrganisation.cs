using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Model.Mitdk
{
	/// <summary>
	/// Organisation in mitdk with only active contact points
	/// </summary>
	public class MitdkLookupOrganisation
	{
		/// <summary>
		/// Cvr of the organisation
		/// </summary>
		public string Cvr { get; set; }

		/// <summary>
		/// Name of the organisation
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// List of active contact points for the organisation
		/// </summary>
		public List<MitdkLookupOrganisationContactPoint> OrganisationContactPoints { get; set; }

		/// <summary>
		/// Information about error
		/// </summary>
		public string InfoOnError { get; set; }
	}

	/// <summary>
	/// Contact point from mitdk lookup
	/// </summary>
	public class MitdkLookupOrganisationContactPoint
	{
		/// <summary>
		/// Guid of the contact point
		/// </summary>
		[JsonProperty("id")]
		public System.Guid Id { get; set; }

		/// <summary>
		/// Name of the contact point
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// Description of the contact point
		/// </summary>
		[JsonProperty("description")]
		public string Description { get; set; }

		/// <summary>
		/// Limit in MB for the contact point
		/// How big messages the contact point allows (Memo Size)
		/// </summary>
		[JsonProperty("memoSizeThresholdMB")]
		public double MemoSizeThresholdMB { get; set; }

		/// <summary>
		/// How many attachments allowed for the contact point
		/// </summary>
		[JsonProperty("allowedNumberOfAttachments")]
		public int AllowedNumberOfAttachments { get; set; }

		/// <summary>
		/// Dont seem to work. Wont be sent when false
		/// </summary>
		[JsonProperty("active")]
		public bool? Active { get; set; }

		/// <summary>
		/// How visible
		/// </summary>
		[JsonProperty("visible")]
		public bool? Visible { get; set; }

		/// <summary>
		/// List of the contact groups this contact point belongs to
		/// </summary>
		[JsonProperty("contactGroups")]
		public List<MitdkLookupOrganisationContactGroup> ContactGroups { get; set; }

		/// <summary>
		/// Concat of the rutes in teh contact groups
		/// </summary>
		public string GroupConcatName { get; set; }

		/// <summary>
		/// List of visible groups
		/// </summary>
		public List<string> VisibleGroups()
		{
			// Never returns null.
			if (ContactGroups == null || ContactGroups.Count == 0) return new List<string>();
			// Each group adds its own visible name followed by every visible ancestor, so shared
			// ancestors can appear more than once.
			return ContactGroups.SelectMany(GetGroups).ToList();
		}

		/// <summary>
		/// Returns one copy per contact group, each named by its path, or just this instance when
		/// there are no groups.
		/// </summary>
		public List<MitdkLookupOrganisationContactPoint> ExtractGroupRelatedContactPoints()
		{
			if (ContactGroups == null || ContactGroups.Count == 0) return new List<MitdkLookupOrganisationContactPoint> { this };
			return ContactGroups
				.Select(GetGroupRutes)
				.Select(g => new MitdkLookupOrganisationContactPoint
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

		/// <summary>
		/// Joins visible names from root to leaf with " - ", for example parent "A" and child "B"
		/// give "A - B". A hidden level is skipped without leaving an extra separator.
		/// </summary>
		private string GetGroupRutes(MitdkLookupOrganisationContactGroup group)
		{
			// Only an explicit false hides a group; null counts as visible.
			var name = group.Visible == false ? string.Empty : group.Name;
			var parentRutes = group.Parent != null
				? GetGroupRutes(group.Parent)
				: string.Empty;
			return parentRutes + (!string.IsNullOrWhiteSpace(parentRutes) && !string.IsNullOrWhiteSpace(name) ? " - " : string.Empty) + name;
		}

		private List<string> GetGroups(MitdkLookupOrganisationContactGroup group)
		{
			var ret = new List<string>();
			if (group.Visible != false)
				ret.Add(group.Name);
			if (group.Parent != null)
				ret.AddRange(GetGroups(group.Parent));
			return ret;
		}
	}

	/// <summary>
	/// Contact group from mitdk lookup; groups nest through Parent
	/// </summary>
	public class MitdkLookupOrganisationContactGroup
	{
		/// <summary>
		/// Name of the group
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// Only an explicit false hides the group
		/// </summary>
		[JsonProperty("visible")]
		public bool? Visible { get; set; }

		/// <summary>
		/// The group this group belongs to
		/// </summary>
		[JsonProperty("parent")]
		public MitdkLookupOrganisationContactGroup Parent { get; set; }
	}
}
