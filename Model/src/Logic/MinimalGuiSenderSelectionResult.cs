using System.Collections.Generic;
using System.Linq;

namespace Model.Logic
{
	/// <summary>
	/// Minial gui sender selection result (for letterx wpf gui).
	/// </summary>
	public class MinimalGuiSenderSelectionResult
	{
		public List<SecureMailBox> SelectedSenders { get; set; }

		public string DisplayError { get; set; }

		/// <summary>
		/// Null when the list is null or empty; otherwise the first entry.
		/// </summary>
		public SecureMailBox SelectedSender => SelectedSenders?.FirstOrDefault();
	}
}
