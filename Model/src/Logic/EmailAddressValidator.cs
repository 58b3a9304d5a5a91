using System.Text.RegularExpressions;

namespace Model.Logic
{
	/// <summary>
	/// Class for validating mail address
	/// Mainly for post / get of mail addresses where we need to know upfront if they are likely correct, before trying to save them
	/// </summary>
	public static class EmailAddressValidator
	{
		/// <summary>
		/// Case-insensitive. It rejects a leading dot, a dot right before "@", and consecutive dots
		/// in an unquoted local part. The address must end in a dot followed by at least two
		/// letters.
		/// </summary>
		private const string Pattern = @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-zÖÄÜÉöäüéÆØÅæøå0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)+)(?<!\.)@[a-zÖÄÜÉöäüéÆØÅæøå0-9][\w\.-]*[a-zÖÄÜÉöäüéÆØÅæøå0-9]*\.[a-z][a-z]*[a-z]$";
	
		private static readonly Regex Regex = new Regex(Pattern, RegexOptions.IgnoreCase);

		/// <summary>
		/// Validates the mail address on multiple layers
		/// </summary>
		/// <param name="mailAddress"></param>
		/// <returns></returns>
		public static bool IsValid(string mailAddress)
		{
			if (mailAddress == null) return false;
			return Regex.IsMatch(mailAddress);
		}
	}
}
