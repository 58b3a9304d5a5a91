using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Model.Mitdk
{
	/// <summary>
	/// Contact point (object that can be sent to)
	/// </summary>
	public class MitdkContactPoint
	{
		/// <summary>
		/// Name of the contact point (function)
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Mail address of the contact point.
		/// </summary>
		public string SecureMailBoxMailAddress { get; set; }

		/// <summary>
		/// ID of the contact point (MITDK / IXNEBEX internal guid)
		/// </summary>
		public string ContactPointId { get; set; }


		/// <summary>
		/// Is active secure mail box.
		/// </summary>
		public bool Active { get; set; }


		/// <summary>
		/// Is visible.
		/// </summary>
		public bool IsVisible { get; set; }

		/// <summary>
		/// Is Contact Point active in IXNEBEX.
		/// </summary>
		public bool ActiveInIxnebex { get; set; }

		/// <summary>
		/// May be null; ExtractGroupRelatedContactPoints then returns this instance unchanged.
		/// </summary>
		public List<MitdkContactGroup> ContactGroups { get; set; }

		/// <summary>
		/// View related property, contains a concat group name from the inner contact groups (one level up, to avoid listing the contact point name).
		/// </summary>
		public string GroupConcatName { get; set; }

		/// <summary>
		/// Copies do not carry ContactGroups, and an empty group path becomes a null
		/// GroupConcatName.
		/// </summary>
		public List<MitdkContactPoint> ExtractGroupRelatedContactPoints()
		{
			if (ContactGroups == null || ContactGroups.Count == 0) return new List<MitdkContactPoint> { this };
			return ContactGroups
				.Select(GetGroupNames)
				.Select(g => new MitdkContactPoint
				{
					ContactPointId = ContactPointId,
					Name = Name,
					Active = Active,
					ContactGroups = null,
					ActiveInIxnebex = ActiveInIxnebex,
					IsVisible = IsVisible,
					SecureMailBoxMailAddress = SecureMailBoxMailAddress,
					GroupConcatName = string.IsNullOrWhiteSpace(g) ? null : g
				}).ToList();
		}

		/// <summary>
		/// Builds the same root-to-leaf " - " path as the lookup contact point; groups with Visible
		/// false are left out.
		/// </summary>
		private string GetGroupNames(MitdkContactGroup group)
		{
			var name = group.Visible == false ? string.Empty : group.Name;
			var parentRutes = group.Parent != null
				? GetGroupNames(group.Parent)
				: string.Empty;
			return parentRutes + (!string.IsNullOrWhiteSpace(parentRutes) && !string.IsNullOrWhiteSpace(name) ? " - " : string.Empty) + name;
		}
	}
}
