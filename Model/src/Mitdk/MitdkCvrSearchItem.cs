namespace Model.Mitdk
{
	/// <summary>
	/// Class for MITDK cvr search response items
	/// </summary>
	public class MitdkCvrSearchItem
	{
		/// <summary>
		/// The name of the owner of the cvr number
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The CVR number found in MITDK
		/// </summary>
		public string CvrNumber { get; set; }
	}
}
