namespace SyraDex
{
	public static class UTF8
	{
		/// <summary>
		/// Decodes the first character of text into its Unicode code point and returns how many
		/// chars of the string it used (2 for a surrogate pair, 0 for an empty string).
		/// </summary>
		public static int UTF8toUnicode(out int unicodeChar, string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				unicodeChar = 0;
				return 0;
			}
			if (char.IsSurrogatePair(text, 0))
			{
				unicodeChar = char.ConvertToUtf32(text, 0);
				return 2;
			}
			unicodeChar = text[0];
			return 1;
		}
	}
}
