using System.Linq;
using System.Collections.Generic;

namespace Model.Logic
{
	/// <summary>
	/// Defines what domain points to what in regards to DigitalPost messages
	/// </summary>
	public static class DigitalPostRouting
	{
		/// <summary>
		/// True if the given mail address belongs to the given domain
		/// </summary>
		/// <param name="address"></param>
		/// <param name="domain"></param>
		/// <returns></returns>
		public static bool IsAddressForDomain(string address, string domain)
			=> (address ?? "").Trim().EndsWith(domain, System.StringComparison.InvariantCultureIgnoreCase);

		/// <summary>
		/// True if the given list contains addresses for the given domain
		/// </summary>
		/// <param name="addresses"></param>
		/// <param name="domain"></param>
		/// <returns></returns>
		public static bool ContainsDeliveryForDomain(IEnumerable<string> addresses, string domain) => addresses?.Any(a => IsAddressForDomain(a, domain)) == true;

	}
}
