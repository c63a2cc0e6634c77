namespace SyraDex
{
	/// <summary>
	/// Creates the managers that text and fonts go through (nothing else creates them). The menu
	/// root calls CreateManagers at the start of its boot, before any layer or text is made.
	/// </summary>
	public static class SyraDexStartup
	{
		/// <summary>
		/// Resources/Database/Dictionary.txt: every phrase, one column per language. Its
		/// language is chosen afterwards by PlayerProfile.SetLangauge (through
		/// AutoDetectLanguage); until then it is English.
		/// </summary>
		public const string DICTIONARY_NAME = "Dictionary";

		/// <summary>
		/// Creates DictionaryManager, loading the dictionary, and FontManager, once each; later
		/// calls keep the existing ones.
		/// </summary>
		public static void CreateManagers()
		{
			if (DictionaryManager.Instance() == null)
			{
				new DictionaryManager().LoadDictionary(DICTIONARY_NAME);
			}
			if (FontManager.Instance() == null)
			{
				new FontManager();
			}
		}
	}
}
