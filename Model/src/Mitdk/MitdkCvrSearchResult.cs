using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.Mitdk
{
	/// <summary>
	/// Class for MITDK cvr search responses
	/// </summary>
	public class MitdkCvrSearchResult
	{
		/// <summary>
		/// Total elements of the mitdk response
		/// </summary>
		public int TotalElements { get; set; }

		/// <summary>
		/// The number of elements returned in the current response, (should match the count of the list)
		/// </summary>
		public int CurrentElements { get; set; }

		/// <summary>
		/// The list holding all the results from the search
		/// </summary>
		public List<MitdkCvrSearchItem> CvrSearchItems { get; set; }
		
	}
}
