namespace Model.Mitdk
{
	/// <summary>
	/// Contact group of a contact point; groups nest through Parent
	/// </summary>
	public class MitdkContactGroup
	{
		/// <summary>
		/// Name of the group
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Only an explicit false hides the group
		/// </summary>
		public bool? Visible { get; set; }

		/// <summary>
		/// The group this group belongs to
		/// </summary>
		public MitdkContactGroup Parent { get; set; }
	}
}
