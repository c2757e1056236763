using System.Globalization;

namespace Uniscribe
{
	/// <summary>
	/// Chinese, Japanese and Korean characters and the line break rules around them: a line may
	/// break before or after an ideograph or kana, but not after an opening mark nor before a
	/// closing one.
	/// </summary>
	internal static class CJK
	{
		/// <summary>
		/// Hangul, CJK radicals to ideographs (kana and CJK punctuation included), Yi, compatibility
		/// ideographs and forms, half and full width forms.
		/// </summary>
		public static bool IsCJK(char c)
		{
			return (c >= 0x1100 && c <= 0x11FF) || (c >= 0x2E80 && c <= 0x9FFF) || (c >= 0xA000 && c <= 0xA4CF)
				|| (c >= 0xAC00 && c <= 0xD7AF) || (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFE30 && c <= 0xFE4F)
				|| (c >= 0xFF00 && c <= 0xFFEF);
		}

		/// <summary>
		/// A line may break on either side of it. Korean separates words with spaces, so Hangul is
		/// not such a character.
		/// </summary>
		public static bool CJKBreak(char c)
		{
			return IsCJK(c) && !(c >= 0x1100 && c <= 0x11FF) && !(c >= 0x3130 && c <= 0x318F) && !(c >= 0xAC00 && c <= 0xD7AF);
		}

		/// <summary>
		/// Opening brackets and quotes: no break after them.
		/// </summary>
		public static bool CJK_OP(char c)
		{
			UnicodeCategory cat = char.GetUnicodeCategory(c);
			return cat == UnicodeCategory.OpenPunctuation || cat == UnicodeCategory.InitialQuotePunctuation;
		}

		/// <summary>
		/// Closing brackets and quotes, and the marks that may not start a line: stops, commas,
		/// small kana, the prolonged sound and iteration marks.
		/// </summary>
		public static bool CJK_CL(char c)
		{
			UnicodeCategory cat = char.GetUnicodeCategory(c);
			return cat == UnicodeCategory.ClosePunctuation || cat == UnicodeCategory.FinalQuotePunctuation
				|| NoStart.IndexOf(c) >= 0;
		}

		const string NoStart = "!),.:;?]}\u3001\u3002\uFF0C\uFF0E\uFF1A\uFF1B\uFF1F\uFF01\u30FB\u30FC\u3005\u309D\u309E\u30FD\u30FE"
			+ "\u3041\u3043\u3045\u3047\u3049\u3063\u3083\u3085\u3087\u308E\u30A1\u30A3\u30A5\u30A7\u30A9\u30C3\u30E3\u30E5\u30E7\u30EE\u30F5\u30F6";
	}
}
