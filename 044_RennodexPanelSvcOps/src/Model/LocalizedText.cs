/*
 * Language codes and text helpers: IsLanguage accepts only the three codes, Any returns the first
 * non-blank of the ru, en and zh texts in that order or null, and Normalize trims text, mapping
 * blank text to null.
 */
namespace Rennodex.Panel.SvcOps.Model
{
	public static class LocalizedText
	{
		public const string Ru = "ru";
		public const string En = "en";
		public const string Zh = "zh";

		public static bool IsLanguage(string lang) => lang == Ru || lang == En || lang == Zh;
		public static string Any(string ru, string en, string zh)
		{
			if (!string.IsNullOrWhiteSpace(ru)) return ru;
			if (!string.IsNullOrWhiteSpace(en)) return en;
			if (!string.IsNullOrWhiteSpace(zh)) return zh;

			return null;
		}

		public static string Normalize(string text) =>
			string.IsNullOrWhiteSpace(text) ? null : text.Trim();
	}
}
