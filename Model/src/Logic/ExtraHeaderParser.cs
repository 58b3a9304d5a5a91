/*
 * Splits a pipe-separated header into a name and a value, returning false rather than throwing.
 */
namespace Model.Logic
{
	public static class ExtraHeaderParser
	{
		public static bool TryParse(string extraHeader, out string name, out string value)
		{
			name = null;
			value = null;

			if (string.IsNullOrWhiteSpace(extraHeader))
			{
				return false;
			}

			// Empty entries are dropped, so "a||b" succeeds while "a|b|c" fails.
			var parts = extraHeader.Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != 2)
			{
				return false;
			}

			name = parts[0];
			value = parts[1];

			return true;
		}
	}
}
