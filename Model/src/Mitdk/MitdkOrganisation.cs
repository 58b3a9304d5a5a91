using System.Collections.Generic;

namespace Model.Mitdk
{
	/// <summary>
	/// MITDK organisation
	/// </summary>
	public class MitdkOrganisation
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
		/// Contact points for the organisation
		/// </summary>
		public List<MitdkContactPoint> ContactPoints { get; set; }

	}
}
