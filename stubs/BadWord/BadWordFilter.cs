// Stand-in for Crosstales' Bad Word Filter: checks text against the word list in badwords.txt beside the build.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Crosstales.BadWord {
	public static class BadWordFilter {
		static Regex words;

		/// <summary>True when the text holds a listed word, in any case, as a whole word or joined to
		/// other words ("CrapKing", "big_damn_hero") but not inside a longer word ("hello", "scrape").</summary>
		public static bool Contains(string text) {
			if (string.IsNullOrEmpty(text)) {
				return false;
			}
			return Words.IsMatch(SplitJoinedWords(text));
		}

		// "CrapKing" -> "Crap King", "big_damn_hero" -> "big damn hero".
		static string SplitJoinedWords(string text) =>
			Regex.Replace(Regex.Replace(text, @"[^\p{L}]+", " "), @"(?<=\p{Ll})(?=\p{Lu})", " ");

		static Regex Words {
			get {
				if (words == null) {
					string path = Path.Combine(AppContext.BaseDirectory, "badwords.txt");
					string[] list = File.ReadAllLines(path).Select(w => w.Trim()).Where(w => w.Length > 0).ToArray();
					string pattern = list.Length == 0 ? "(?!)" : @"(?<!\p{L})(" + string.Join("|", list.Select(Regex.Escape)) + @")(?!\p{L})";
					words = new Regex(pattern, RegexOptions.IgnoreCase);
				}
				return words;
			}
		}
	}
}
