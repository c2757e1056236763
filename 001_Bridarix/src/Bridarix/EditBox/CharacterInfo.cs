/*
 * Answers, for any UTF-16 code unit, whether it belongs to a fixed set of characters with a strong
 * bidirectional type. One shared instance, reached through the static Instance field, fills a
 * 65536-bit BitArray once in its private constructor by calling setRange for each listed range.
 * IsBiDiStrong then does nothing but index that array. Nothing in the class changes the table
 * after construction. Left-to-right and right-to-left characters are marked alike, so a true
 * result does not say which direction applies.
 */
using System.Collections;

namespace Bridarix.EditBox
{
	/// <summary>
	///  verifies if a character has a strong bidi direction.
	/// </summary>
	public class CharacterInfo
	{
		/// <summary>
		/// returns <strong>true</strong> if the given character is strong BiDi.
		/// </summary>
		public bool IsBiDiStrong(char c)
		{
			// Every char converts to a value from 0 to 65535, which is exactly the array's index
			// range, so the lookup cannot go out of bounds. A character outside the Basic
			// Multilingual Plane arrives as two surrogate code units, and each half is looked up
			// on its own rather than as the combined code point.
			int indx = (int)c;

			// Anything that no range in initStrongBidi covers reads false, for example '0' (0x30),
			// space (0x20) or '×' (0xd7, which falls in the gap between the 0xc0–0xd6 and
			// 0xd8–0xf6 ranges).
			return isStrongBidi[indx];
		}

		/// <summary>
		/// One bit per code unit, all false until initStrongBidi runs. Field initializers run
		/// before the constructor body, so the array already exists when the constructor fills it.
		/// </summary>
		private BitArray isStrongBidi = new BitArray(65536, false);

		/// <summary>
		/// Private, so other code reaches the table only through Instance. Building it walks 474
		/// ranges and sets tens of thousands of bits, and this work is done once rather than on
		/// every lookup.
		/// </summary>
		private CharacterInfo()
		{
			initStrongBidi();
		}

		/// <summary>
		/// Sets every index from first through last, with both ends inclusive, to value. A single
		/// character is passed as first == last, and first &gt; last leaves the array untouched. An
		/// index outside 0–65535 makes the BitArray indexer throw ArgumentOutOfRangeException.
		/// </summary>
		private void setRange(BitArray where, int first, int last, bool value)
		{
			// Example: first = 0x41 and last = 0x5a write 0x5a − 0x41 + 1 = 26 bits.
			for (int i = first; i <= last; i++)
				where[i] = value;
		}

		/// <summary>
		/// Every call sets bits to true, so the order of the calls does not matter and an overlap,
		/// as at 0xf8ff, does no harm. The ranges are listed in ascending order of their first code
		/// unit. Keeping that order when adding a range makes gaps and duplicates easy to spot.
		/// </summary>
		private void initStrongBidi()
		{
			// Basic Latin letters: 0x41–0x5a is 'A'–'Z', and the next call, 0x61–0x7a, is 'a'–'z'.
			// ASCII digits, punctuation and controls stay false.
			setRange(isStrongBidi, 0x41, 0x5a, true);
			setRange(isStrongBidi, 0x61, 0x7a, true);
			// Each of these three entries is a single code point, passed with first equal to last.
			setRange(isStrongBidi, 0xaa, 0xaa, true);
			setRange(isStrongBidi, 0xb5, 0xb5, true);
			setRange(isStrongBidi, 0xba, 0xba, true);
			// Latin-1 letters in three runs. The breaks at 0xd7 and 0xf7 leave the multiplication
			// and division signs false. The third run continues up to 0x2b8, through Latin
			// Extended-A, Latin Extended-B and IPA into the modifier letters.
			setRange(isStrongBidi, 0xc0, 0xd6, true);
			setRange(isStrongBidi, 0xd8, 0xf6, true);
			setRange(isStrongBidi, 0xf8, 0x2b8, true);
			// Further modifier letters are set in short runs, and the unset code units between
			// them read false.
			setRange(isStrongBidi, 0x2bb, 0x2c1, true);
			setRange(isStrongBidi, 0x2d0, 0x2d1, true);
			setRange(isStrongBidi, 0x2e0, 0x2e4, true);
			setRange(isStrongBidi, 0x2ee, 0x2ee, true);
			// Greek and Cyrillic are set with holes left false. For example, 0x483–0x489, between
			// the 0x3f7–0x482 and 0x48a–0x525 runs, is never set.
			setRange(isStrongBidi, 0x370, 0x373, true);
			setRange(isStrongBidi, 0x376, 0x377, true);
			setRange(isStrongBidi, 0x37a, 0x37d, true);
			setRange(isStrongBidi, 0x386, 0x386, true);
			setRange(isStrongBidi, 0x388, 0x38a, true);
			setRange(isStrongBidi, 0x38c, 0x38c, true);
			setRange(isStrongBidi, 0x38e, 0x3a1, true);
			setRange(isStrongBidi, 0x3a3, 0x3f5, true);
			setRange(isStrongBidi, 0x3f7, 0x482, true);
			setRange(isStrongBidi, 0x48a, 0x525, true);
			// Armenian: capitals at 0x531–0x556 and lowercase at 0x561–0x587. The code units
			// 0x557–0x558 and 0x560 are left false.
			setRange(isStrongBidi, 0x531, 0x556, true);
			setRange(isStrongBidi, 0x559, 0x55f, true);
			setRange(isStrongBidi, 0x561, 0x587, true);
			setRange(isStrongBidi, 0x589, 0x589, true);
			// Right-to-left script starts here, and its entries are true just like the Latin ones
			// above because the table records strength, not direction. Isolated Hebrew punctuation
			// is set one code point at a time.
			setRange(isStrongBidi, 0x5be, 0x5be, true);
			setRange(isStrongBidi, 0x5c0, 0x5c0, true);
			setRange(isStrongBidi, 0x5c3, 0x5c3, true);
			setRange(isStrongBidi, 0x5c6, 0x5c6, true);
			setRange(isStrongBidi, 0x5d0, 0x5ea, true);
			setRange(isStrongBidi, 0x5f0, 0x5f4, true);
			// Arabic block entries. The run 0x621–0x64a holds the letters. The code units
			// 0x64b–0x66c, between that run and 0x66d, stay false, and they include the
			// Arabic-Indic digits 0x660–0x669.
			setRange(isStrongBidi, 0x608, 0x608, true);
			setRange(isStrongBidi, 0x60b, 0x60b, true);
			setRange(isStrongBidi, 0x60d, 0x60d, true);
			setRange(isStrongBidi, 0x61b, 0x61b, true);
			setRange(isStrongBidi, 0x61e, 0x61f, true);
			setRange(isStrongBidi, 0x621, 0x64a, true);
			setRange(isStrongBidi, 0x66d, 0x66f, true);
			setRange(isStrongBidi, 0x671, 0x6d5, true);
			setRange(isStrongBidi, 0x6e5, 0x6e6, true);
			setRange(isStrongBidi, 0x6ee, 0x6ef, true);
			// The runs up to 0x83e continue through the Syriac, Thaana, NKo and Samaritan blocks.
			// The runs 0x6fa–0x70d and 0x74d–0x7a5 each cross a block boundary in a single call.
			setRange(isStrongBidi, 0x6fa, 0x70d, true);
			setRange(isStrongBidi, 0x710, 0x710, true);
			setRange(isStrongBidi, 0x712, 0x72f, true);
			setRange(isStrongBidi, 0x74d, 0x7a5, true);
			setRange(isStrongBidi, 0x7b1, 0x7b1, true);
			setRange(isStrongBidi, 0x7c0, 0x7ea, true);
			setRange(isStrongBidi, 0x7f4, 0x7f5, true);
			setRange(isStrongBidi, 0x7fa, 0x7fa, true);
			setRange(isStrongBidi, 0x800, 0x815, true);
			setRange(isStrongBidi, 0x81a, 0x81a, true);
			setRange(isStrongBidi, 0x824, 0x824, true);
			setRange(isStrongBidi, 0x828, 0x828, true);
			setRange(isStrongBidi, 0x830, 0x83e, true);
			// Indic scripts from the Devanagari block at 0x900 onward are listed as many short
			// runs, and the code units skipped between runs stay false.
			setRange(isStrongBidi, 0x903, 0x939, true);
			setRange(isStrongBidi, 0x93d, 0x940, true);
			setRange(isStrongBidi, 0x949, 0x94c, true);
			setRange(isStrongBidi, 0x94e, 0x94e, true);
			setRange(isStrongBidi, 0x950, 0x950, true);
			setRange(isStrongBidi, 0x958, 0x961, true);
			setRange(isStrongBidi, 0x964, 0x972, true);
			setRange(isStrongBidi, 0x979, 0x97f, true);
			// Bengali starts here at 0x982. Gurmukhi, Gujarati, Oriya, Tamil, Telugu, Kannada,
			// Malayalam and Sinhala follow in the same pattern of short runs.
			setRange(isStrongBidi, 0x982, 0x983, true);
			setRange(isStrongBidi, 0x985, 0x98c, true);
			setRange(isStrongBidi, 0x98f, 0x990, true);
			setRange(isStrongBidi, 0x993, 0x9a8, true);
			setRange(isStrongBidi, 0x9aa, 0x9b0, true);
			setRange(isStrongBidi, 0x9b2, 0x9b2, true);
			setRange(isStrongBidi, 0x9b6, 0x9b9, true);
			setRange(isStrongBidi, 0x9bd, 0x9c0, true);
			setRange(isStrongBidi, 0x9c7, 0x9c8, true);
			setRange(isStrongBidi, 0x9cb, 0x9cc, true);
			setRange(isStrongBidi, 0x9ce, 0x9ce, true);
			setRange(isStrongBidi, 0x9d7, 0x9d7, true);
			setRange(isStrongBidi, 0x9dc, 0x9dd, true);
			setRange(isStrongBidi, 0x9df, 0x9e1, true);
			setRange(isStrongBidi, 0x9e6, 0x9f1, true);
			setRange(isStrongBidi, 0x9f4, 0x9fa, true);
			setRange(isStrongBidi, 0xa03, 0xa03, true);
			setRange(isStrongBidi, 0xa05, 0xa0a, true);
			setRange(isStrongBidi, 0xa0f, 0xa10, true);
			setRange(isStrongBidi, 0xa13, 0xa28, true);
			setRange(isStrongBidi, 0xa2a, 0xa30, true);
			setRange(isStrongBidi, 0xa32, 0xa33, true);
			setRange(isStrongBidi, 0xa35, 0xa36, true);
			setRange(isStrongBidi, 0xa38, 0xa39, true);
			setRange(isStrongBidi, 0xa3e, 0xa40, true);
			setRange(isStrongBidi, 0xa59, 0xa5c, true);
			setRange(isStrongBidi, 0xa5e, 0xa5e, true);
			setRange(isStrongBidi, 0xa66, 0xa6f, true);
			setRange(isStrongBidi, 0xa72, 0xa74, true);
			setRange(isStrongBidi, 0xa83, 0xa83, true);
			setRange(isStrongBidi, 0xa85, 0xa8d, true);
			setRange(isStrongBidi, 0xa8f, 0xa91, true);
			setRange(isStrongBidi, 0xa93, 0xaa8, true);
			setRange(isStrongBidi, 0xaaa, 0xab0, true);
			setRange(isStrongBidi, 0xab2, 0xab3, true);
			setRange(isStrongBidi, 0xab5, 0xab9, true);
			setRange(isStrongBidi, 0xabd, 0xac0, true);
			setRange(isStrongBidi, 0xac9, 0xac9, true);
			setRange(isStrongBidi, 0xacb, 0xacc, true);
			setRange(isStrongBidi, 0xad0, 0xad0, true);
			setRange(isStrongBidi, 0xae0, 0xae1, true);
			setRange(isStrongBidi, 0xae6, 0xaef, true);
			setRange(isStrongBidi, 0xb02, 0xb03, true);
			setRange(isStrongBidi, 0xb05, 0xb0c, true);
			setRange(isStrongBidi, 0xb0f, 0xb10, true);
			setRange(isStrongBidi, 0xb13, 0xb28, true);
			setRange(isStrongBidi, 0xb2a, 0xb30, true);
			setRange(isStrongBidi, 0xb32, 0xb33, true);
			setRange(isStrongBidi, 0xb35, 0xb39, true);
			setRange(isStrongBidi, 0xb3d, 0xb3e, true);
			setRange(isStrongBidi, 0xb40, 0xb40, true);
			setRange(isStrongBidi, 0xb47, 0xb48, true);
			setRange(isStrongBidi, 0xb4b, 0xb4c, true);
			setRange(isStrongBidi, 0xb57, 0xb57, true);
			setRange(isStrongBidi, 0xb5c, 0xb5d, true);
			setRange(isStrongBidi, 0xb5f, 0xb61, true);
			setRange(isStrongBidi, 0xb66, 0xb71, true);
			// Tamil entries, many of them only one or two code units wide. Each code unit that
			// none of them covers reads false.
			setRange(isStrongBidi, 0xb83, 0xb83, true);
			setRange(isStrongBidi, 0xb85, 0xb8a, true);
			setRange(isStrongBidi, 0xb8e, 0xb90, true);
			setRange(isStrongBidi, 0xb92, 0xb95, true);
			setRange(isStrongBidi, 0xb99, 0xb9a, true);
			setRange(isStrongBidi, 0xb9c, 0xb9c, true);
			setRange(isStrongBidi, 0xb9e, 0xb9f, true);
			setRange(isStrongBidi, 0xba3, 0xba4, true);
			setRange(isStrongBidi, 0xba8, 0xbaa, true);
			setRange(isStrongBidi, 0xbae, 0xbb9, true);
			setRange(isStrongBidi, 0xbbe, 0xbbf, true);
			setRange(isStrongBidi, 0xbc1, 0xbc2, true);
			setRange(isStrongBidi, 0xbc6, 0xbc8, true);
			setRange(isStrongBidi, 0xbca, 0xbcc, true);
			setRange(isStrongBidi, 0xbd0, 0xbd0, true);
			setRange(isStrongBidi, 0xbd7, 0xbd7, true);
			setRange(isStrongBidi, 0xbe6, 0xbf2, true);
			setRange(isStrongBidi, 0xc01, 0xc03, true);
			setRange(isStrongBidi, 0xc05, 0xc0c, true);
			setRange(isStrongBidi, 0xc0e, 0xc10, true);
			setRange(isStrongBidi, 0xc12, 0xc28, true);
			setRange(isStrongBidi, 0xc2a, 0xc33, true);
			setRange(isStrongBidi, 0xc35, 0xc39, true);
			setRange(isStrongBidi, 0xc3d, 0xc3d, true);
			setRange(isStrongBidi, 0xc41, 0xc44, true);
			setRange(isStrongBidi, 0xc58, 0xc59, true);
			setRange(isStrongBidi, 0xc60, 0xc61, true);
			setRange(isStrongBidi, 0xc66, 0xc6f, true);
			setRange(isStrongBidi, 0xc7f, 0xc7f, true);
			setRange(isStrongBidi, 0xc82, 0xc83, true);
			setRange(isStrongBidi, 0xc85, 0xc8c, true);
			setRange(isStrongBidi, 0xc8e, 0xc90, true);
			setRange(isStrongBidi, 0xc92, 0xca8, true);
			setRange(isStrongBidi, 0xcaa, 0xcb3, true);
			setRange(isStrongBidi, 0xcb5, 0xcb9, true);
			setRange(isStrongBidi, 0xcbd, 0xcc4, true);
			setRange(isStrongBidi, 0xcc6, 0xcc8, true);
			setRange(isStrongBidi, 0xcca, 0xccb, true);
			setRange(isStrongBidi, 0xcd5, 0xcd6, true);
			setRange(isStrongBidi, 0xcde, 0xcde, true);
			setRange(isStrongBidi, 0xce0, 0xce1, true);
			setRange(isStrongBidi, 0xce6, 0xcef, true);
			setRange(isStrongBidi, 0xd02, 0xd03, true);
			setRange(isStrongBidi, 0xd05, 0xd0c, true);
			setRange(isStrongBidi, 0xd0e, 0xd10, true);
			setRange(isStrongBidi, 0xd12, 0xd28, true);
			setRange(isStrongBidi, 0xd2a, 0xd39, true);
			setRange(isStrongBidi, 0xd3d, 0xd40, true);
			setRange(isStrongBidi, 0xd46, 0xd48, true);
			setRange(isStrongBidi, 0xd4a, 0xd4c, true);
			setRange(isStrongBidi, 0xd57, 0xd57, true);
			setRange(isStrongBidi, 0xd60, 0xd61, true);
			setRange(isStrongBidi, 0xd66, 0xd75, true);
			setRange(isStrongBidi, 0xd79, 0xd7f, true);
			setRange(isStrongBidi, 0xd82, 0xd83, true);
			setRange(isStrongBidi, 0xd85, 0xd96, true);
			setRange(isStrongBidi, 0xd9a, 0xdb1, true);
			setRange(isStrongBidi, 0xdb3, 0xdbb, true);
			setRange(isStrongBidi, 0xdbd, 0xdbd, true);
			setRange(isStrongBidi, 0xdc0, 0xdc6, true);
			setRange(isStrongBidi, 0xdcf, 0xdd1, true);
			setRange(isStrongBidi, 0xdd8, 0xddf, true);
			setRange(isStrongBidi, 0xdf2, 0xdf4, true);
			// Thai: 0xe01–0xe30, then 0xe32–0xe33 and 0xe40–0xe46. The code units 0xe31 and
			// 0xe34–0xe3f stay false.
			setRange(isStrongBidi, 0xe01, 0xe30, true);
			setRange(isStrongBidi, 0xe32, 0xe33, true);
			setRange(isStrongBidi, 0xe40, 0xe46, true);
			setRange(isStrongBidi, 0xe4f, 0xe5b, true);
			// Lao entries are mostly single code units or pairs, so neighboring values that are
			// not listed read false.
			setRange(isStrongBidi, 0xe81, 0xe82, true);
			setRange(isStrongBidi, 0xe84, 0xe84, true);
			setRange(isStrongBidi, 0xe87, 0xe88, true);
			setRange(isStrongBidi, 0xe8a, 0xe8a, true);
			setRange(isStrongBidi, 0xe8d, 0xe8d, true);
			setRange(isStrongBidi, 0xe94, 0xe97, true);
			setRange(isStrongBidi, 0xe99, 0xe9f, true);
			setRange(isStrongBidi, 0xea1, 0xea3, true);
			setRange(isStrongBidi, 0xea5, 0xea5, true);
			setRange(isStrongBidi, 0xea7, 0xea7, true);
			setRange(isStrongBidi, 0xeaa, 0xeab, true);
			setRange(isStrongBidi, 0xead, 0xeb0, true);
			setRange(isStrongBidi, 0xeb2, 0xeb3, true);
			setRange(isStrongBidi, 0xebd, 0xebd, true);
			setRange(isStrongBidi, 0xec0, 0xec4, true);
			setRange(isStrongBidi, 0xec6, 0xec6, true);
			setRange(isStrongBidi, 0xed0, 0xed9, true);
			setRange(isStrongBidi, 0xedc, 0xedd, true);
			// Tibetan block entries begin at 0xf00.
			setRange(isStrongBidi, 0xf00, 0xf17, true);
			setRange(isStrongBidi, 0xf1a, 0xf34, true);
			setRange(isStrongBidi, 0xf36, 0xf36, true);
			setRange(isStrongBidi, 0xf38, 0xf38, true);
			setRange(isStrongBidi, 0xf3e, 0xf47, true);
			setRange(isStrongBidi, 0xf49, 0xf6c, true);
			setRange(isStrongBidi, 0xf7f, 0xf7f, true);
			setRange(isStrongBidi, 0xf85, 0xf85, true);
			setRange(isStrongBidi, 0xf88, 0xf8b, true);
			setRange(isStrongBidi, 0xfbe, 0xfc5, true);
			setRange(isStrongBidi, 0xfc7, 0xfcc, true);
			setRange(isStrongBidi, 0xfce, 0xfd8, true);
			// Myanmar runs start at 0x1000. The run 0x109e–0x10c5 crosses into the Georgian block,
			// which continues up to 0x10fc.
			setRange(isStrongBidi, 0x1000, 0x102c, true);
			setRange(isStrongBidi, 0x1031, 0x1031, true);
			setRange(isStrongBidi, 0x1038, 0x1038, true);
			setRange(isStrongBidi, 0x103b, 0x103c, true);
			setRange(isStrongBidi, 0x103f, 0x1057, true);
			setRange(isStrongBidi, 0x105a, 0x105d, true);
			setRange(isStrongBidi, 0x1061, 0x1070, true);
			setRange(isStrongBidi, 0x1075, 0x1081, true);
			setRange(isStrongBidi, 0x1083, 0x1084, true);
			setRange(isStrongBidi, 0x1087, 0x108c, true);
			setRange(isStrongBidi, 0x108e, 0x109c, true);
			setRange(isStrongBidi, 0x109e, 0x10c5, true);
			setRange(isStrongBidi, 0x10d0, 0x10fc, true);
			// This single call spans all of Hangul Jamo, 0x1100–0x11ff, and the start of Ethiopic
			// at 0x1200. The following lines set the rest of Ethiopic in pieces.
			setRange(isStrongBidi, 0x1100, 0x1248, true);
			setRange(isStrongBidi, 0x124a, 0x124d, true);
			setRange(isStrongBidi, 0x1250, 0x1256, true);
			setRange(isStrongBidi, 0x1258, 0x1258, true);
			setRange(isStrongBidi, 0x125a, 0x125d, true);
			setRange(isStrongBidi, 0x1260, 0x1288, true);
			setRange(isStrongBidi, 0x128a, 0x128d, true);
			setRange(isStrongBidi, 0x1290, 0x12b0, true);
			setRange(isStrongBidi, 0x12b2, 0x12b5, true);
			setRange(isStrongBidi, 0x12b8, 0x12be, true);
			setRange(isStrongBidi, 0x12c0, 0x12c0, true);
			setRange(isStrongBidi, 0x12c2, 0x12c5, true);
			setRange(isStrongBidi, 0x12c8, 0x12d6, true);
			setRange(isStrongBidi, 0x12d8, 0x1310, true);
			setRange(isStrongBidi, 0x1312, 0x1315, true);
			setRange(isStrongBidi, 0x1318, 0x135a, true);
			setRange(isStrongBidi, 0x1360, 0x137c, true);
			setRange(isStrongBidi, 0x1380, 0x138f, true);
			// Cherokee, 0x13a0–0x13f4, and Canadian syllabics, 0x1401–0x167f. The Ogham space mark
			// 0x1680 is skipped and stays false, while the Ogham and Runic letters after it are
			// set.
			setRange(isStrongBidi, 0x13a0, 0x13f4, true);
			setRange(isStrongBidi, 0x1401, 0x167f, true);
			setRange(isStrongBidi, 0x1681, 0x169a, true);
			setRange(isStrongBidi, 0x16a0, 0x16f0, true);
			setRange(isStrongBidi, 0x1700, 0x170c, true);
			setRange(isStrongBidi, 0x170e, 0x1711, true);
			setRange(isStrongBidi, 0x1720, 0x1731, true);
			setRange(isStrongBidi, 0x1735, 0x1736, true);
			setRange(isStrongBidi, 0x1740, 0x1751, true);
			setRange(isStrongBidi, 0x1760, 0x176c, true);
			setRange(isStrongBidi, 0x176e, 0x1770, true);
			// Khmer entries start at 0x1780. The code units between 0x17b7 and 0x17bd are not set.
			setRange(isStrongBidi, 0x1780, 0x17b6, true);
			setRange(isStrongBidi, 0x17be, 0x17c5, true);
			setRange(isStrongBidi, 0x17c7, 0x17c8, true);
			setRange(isStrongBidi, 0x17d4, 0x17da, true);
			setRange(isStrongBidi, 0x17dc, 0x17dc, true);
			setRange(isStrongBidi, 0x17e0, 0x17e9, true);
			setRange(isStrongBidi, 0x1810, 0x1819, true);
			// Mongolian letters. The Mongolian digits 0x1810–0x1819 on the line above are set as
			// well.
			setRange(isStrongBidi, 0x1820, 0x1877, true);
			setRange(isStrongBidi, 0x1880, 0x18a8, true);
			setRange(isStrongBidi, 0x18aa, 0x18aa, true);
			setRange(isStrongBidi, 0x18b0, 0x18f5, true);
			setRange(isStrongBidi, 0x1900, 0x191c, true);
			setRange(isStrongBidi, 0x1923, 0x1926, true);
			setRange(isStrongBidi, 0x1929, 0x192b, true);
			setRange(isStrongBidi, 0x1930, 0x1931, true);
			setRange(isStrongBidi, 0x1933, 0x1938, true);
			setRange(isStrongBidi, 0x1946, 0x196d, true);
			setRange(isStrongBidi, 0x1970, 0x1974, true);
			setRange(isStrongBidi, 0x1980, 0x19ab, true);
			setRange(isStrongBidi, 0x19b0, 0x19c9, true);
			setRange(isStrongBidi, 0x19d0, 0x19da, true);
			setRange(isStrongBidi, 0x1a00, 0x1a16, true);
			setRange(isStrongBidi, 0x1a19, 0x1a1b, true);
			setRange(isStrongBidi, 0x1a1e, 0x1a55, true);
			setRange(isStrongBidi, 0x1a57, 0x1a57, true);
			setRange(isStrongBidi, 0x1a61, 0x1a61, true);
			setRange(isStrongBidi, 0x1a63, 0x1a64, true);
			setRange(isStrongBidi, 0x1a6d, 0x1a72, true);
			setRange(isStrongBidi, 0x1a80, 0x1a89, true);
			setRange(isStrongBidi, 0x1a90, 0x1a99, true);
			setRange(isStrongBidi, 0x1aa0, 0x1aad, true);
			setRange(isStrongBidi, 0x1b04, 0x1b33, true);
			setRange(isStrongBidi, 0x1b35, 0x1b35, true);
			setRange(isStrongBidi, 0x1b3b, 0x1b3b, true);
			setRange(isStrongBidi, 0x1b3d, 0x1b41, true);
			setRange(isStrongBidi, 0x1b43, 0x1b4b, true);
			setRange(isStrongBidi, 0x1b50, 0x1b6a, true);
			setRange(isStrongBidi, 0x1b74, 0x1b7c, true);
			setRange(isStrongBidi, 0x1b82, 0x1ba1, true);
			setRange(isStrongBidi, 0x1ba6, 0x1ba7, true);
			setRange(isStrongBidi, 0x1baa, 0x1baa, true);
			setRange(isStrongBidi, 0x1bae, 0x1bb9, true);
			setRange(isStrongBidi, 0x1c00, 0x1c2b, true);
			setRange(isStrongBidi, 0x1c34, 0x1c35, true);
			setRange(isStrongBidi, 0x1c3b, 0x1c49, true);
			setRange(isStrongBidi, 0x1c4d, 0x1c7f, true);
			setRange(isStrongBidi, 0x1cd3, 0x1cd3, true);
			setRange(isStrongBidi, 0x1ce1, 0x1ce1, true);
			setRange(isStrongBidi, 0x1ce9, 0x1cec, true);
			setRange(isStrongBidi, 0x1cee, 0x1cf2, true);
			// Phonetic extensions, 0x1d00–0x1dbf, then a run from 0x1e00 that covers Latin
			// Extended Additional and continues into Greek Extended up to 0x1f15.
			setRange(isStrongBidi, 0x1d00, 0x1dbf, true);
			setRange(isStrongBidi, 0x1e00, 0x1f15, true);
			setRange(isStrongBidi, 0x1f18, 0x1f1d, true);
			setRange(isStrongBidi, 0x1f20, 0x1f45, true);
			setRange(isStrongBidi, 0x1f48, 0x1f4d, true);
			setRange(isStrongBidi, 0x1f50, 0x1f57, true);
			setRange(isStrongBidi, 0x1f59, 0x1f59, true);
			setRange(isStrongBidi, 0x1f5b, 0x1f5b, true);
			setRange(isStrongBidi, 0x1f5d, 0x1f5d, true);
			setRange(isStrongBidi, 0x1f5f, 0x1f7d, true);
			setRange(isStrongBidi, 0x1f80, 0x1fb4, true);
			setRange(isStrongBidi, 0x1fb6, 0x1fbc, true);
			setRange(isStrongBidi, 0x1fbe, 0x1fbe, true);
			setRange(isStrongBidi, 0x1fc2, 0x1fc4, true);
			setRange(isStrongBidi, 0x1fc6, 0x1fcc, true);
			setRange(isStrongBidi, 0x1fd0, 0x1fd3, true);
			setRange(isStrongBidi, 0x1fd6, 0x1fdb, true);
			setRange(isStrongBidi, 0x1fe0, 0x1fec, true);
			setRange(isStrongBidi, 0x1ff2, 0x1ff4, true);
			setRange(isStrongBidi, 0x1ff6, 0x1ffc, true);
			// 0x200e and 0x200f are the left-to-right and right-to-left marks. The next two calls
			// add the embedding and override controls 0x202a–0x202b and 0x202d–0x202e and leave
			// 0x202c, pop directional formatting, false.
			setRange(isStrongBidi, 0x200e, 0x200f, true);
			setRange(isStrongBidi, 0x202a, 0x202b, true);
			setRange(isStrongBidi, 0x202d, 0x202e, true);
			setRange(isStrongBidi, 0x2071, 0x2071, true);
			setRange(isStrongBidi, 0x207f, 0x207f, true);
			setRange(isStrongBidi, 0x2090, 0x2094, true);
			// Letterlike symbols are set singly or in short runs, so their neighbors in the 0x2100
			// block can read false. For example, 0x2103 is false.
			setRange(isStrongBidi, 0x2102, 0x2102, true);
			setRange(isStrongBidi, 0x2107, 0x2107, true);
			setRange(isStrongBidi, 0x210a, 0x2113, true);
			setRange(isStrongBidi, 0x2115, 0x2115, true);
			setRange(isStrongBidi, 0x2119, 0x211d, true);
			setRange(isStrongBidi, 0x2124, 0x2124, true);
			setRange(isStrongBidi, 0x2126, 0x2126, true);
			setRange(isStrongBidi, 0x2128, 0x2128, true);
			setRange(isStrongBidi, 0x212a, 0x212d, true);
			setRange(isStrongBidi, 0x212f, 0x2139, true);
			setRange(isStrongBidi, 0x213c, 0x213f, true);
			setRange(isStrongBidi, 0x2145, 0x2149, true);
			setRange(isStrongBidi, 0x214e, 0x214f, true);
			// Roman numerals and the related number forms, 0x2160–0x2188.
			setRange(isStrongBidi, 0x2160, 0x2188, true);
			setRange(isStrongBidi, 0x2336, 0x237a, true);
			setRange(isStrongBidi, 0x2395, 0x2395, true);
			// Covers the parenthesized and circled Latin letters among the enclosed alphanumerics.
			setRange(isStrongBidi, 0x249c, 0x24e9, true);
			setRange(isStrongBidi, 0x26ac, 0x26ac, true);
			// The whole Braille patterns block: 0x28ff − 0x2800 + 1 = 256 code units.
			setRange(isStrongBidi, 0x2800, 0x28ff, true);
			// Glagolitic is set in two runs, with 0x2c2f left false.
			setRange(isStrongBidi, 0x2c00, 0x2c2e, true);
			setRange(isStrongBidi, 0x2c30, 0x2c5e, true);
			setRange(isStrongBidi, 0x2c60, 0x2ce4, true);
			setRange(isStrongBidi, 0x2ceb, 0x2cee, true);
			setRange(isStrongBidi, 0x2d00, 0x2d25, true);
			setRange(isStrongBidi, 0x2d30, 0x2d65, true);
			setRange(isStrongBidi, 0x2d6f, 0x2d6f, true);
			setRange(isStrongBidi, 0x2d80, 0x2d96, true);
			setRange(isStrongBidi, 0x2da0, 0x2da6, true);
			setRange(isStrongBidi, 0x2da8, 0x2dae, true);
			setRange(isStrongBidi, 0x2db0, 0x2db6, true);
			setRange(isStrongBidi, 0x2db8, 0x2dbe, true);
			setRange(isStrongBidi, 0x2dc0, 0x2dc6, true);
			setRange(isStrongBidi, 0x2dc8, 0x2dce, true);
			setRange(isStrongBidi, 0x2dd0, 0x2dd6, true);
			setRange(isStrongBidi, 0x2dd8, 0x2dde, true);
			// CJK symbols and punctuation are set only in the listed runs. The code units
			// 0x3000–0x3004, including the ideographic space at 0x3000, stay false.
			setRange(isStrongBidi, 0x3005, 0x3007, true);
			setRange(isStrongBidi, 0x3021, 0x3029, true);
			setRange(isStrongBidi, 0x3031, 0x3035, true);
			setRange(isStrongBidi, 0x3038, 0x303c, true);
			// Hiragana runs from 0x3041 to 0x3096, and Katakana follows in two runs. The katakana
			// middle dot 0x30fb sits in the gap between them and reads false.
			setRange(isStrongBidi, 0x3041, 0x3096, true);
			setRange(isStrongBidi, 0x309d, 0x309f, true);
			setRange(isStrongBidi, 0x30a1, 0x30fa, true);
			setRange(isStrongBidi, 0x30fc, 0x30ff, true);
			setRange(isStrongBidi, 0x3105, 0x312d, true);
			setRange(isStrongBidi, 0x3131, 0x318e, true);
			setRange(isStrongBidi, 0x3190, 0x31b7, true);
			setRange(isStrongBidi, 0x31f0, 0x321c, true);
			setRange(isStrongBidi, 0x3220, 0x324f, true);
			setRange(isStrongBidi, 0x3260, 0x327b, true);
			setRange(isStrongBidi, 0x327f, 0x32b0, true);
			setRange(isStrongBidi, 0x32c0, 0x32cb, true);
			setRange(isStrongBidi, 0x32d0, 0x32fe, true);
			setRange(isStrongBidi, 0x3300, 0x3376, true);
			setRange(isStrongBidi, 0x337b, 0x33dd, true);
			setRange(isStrongBidi, 0x33e0, 0x33fe, true);
			// The largest runs are this one and the next, both CJK ideographs. This one sets
			// 0x4db5 − 0x3400 + 1 = 6582 bits. The next sets 0x9fcb − 0x4e00 + 1 = 20940 bits.
			setRange(isStrongBidi, 0x3400, 0x4db5, true);
			setRange(isStrongBidi, 0x4e00, 0x9fcb, true);
			// Yi syllables start at 0xa000, followed by runs that reach up to 0xabf9.
			setRange(isStrongBidi, 0xa000, 0xa48c, true);
			setRange(isStrongBidi, 0xa4d0, 0xa60c, true);
			setRange(isStrongBidi, 0xa610, 0xa62b, true);
			setRange(isStrongBidi, 0xa640, 0xa65f, true);
			setRange(isStrongBidi, 0xa662, 0xa66e, true);
			setRange(isStrongBidi, 0xa680, 0xa697, true);
			setRange(isStrongBidi, 0xa6a0, 0xa6ef, true);
			setRange(isStrongBidi, 0xa6f2, 0xa6f7, true);
			setRange(isStrongBidi, 0xa722, 0xa787, true);
			setRange(isStrongBidi, 0xa789, 0xa78c, true);
			setRange(isStrongBidi, 0xa7fb, 0xa801, true);
			setRange(isStrongBidi, 0xa803, 0xa805, true);
			setRange(isStrongBidi, 0xa807, 0xa80a, true);
			setRange(isStrongBidi, 0xa80c, 0xa824, true);
			setRange(isStrongBidi, 0xa827, 0xa827, true);
			setRange(isStrongBidi, 0xa830, 0xa837, true);
			setRange(isStrongBidi, 0xa840, 0xa873, true);
			setRange(isStrongBidi, 0xa880, 0xa8c3, true);
			setRange(isStrongBidi, 0xa8ce, 0xa8d9, true);
			setRange(isStrongBidi, 0xa8f2, 0xa8fb, true);
			setRange(isStrongBidi, 0xa900, 0xa925, true);
			setRange(isStrongBidi, 0xa92e, 0xa946, true);
			setRange(isStrongBidi, 0xa952, 0xa953, true);
			setRange(isStrongBidi, 0xa95f, 0xa97c, true);
			setRange(isStrongBidi, 0xa983, 0xa9b2, true);
			setRange(isStrongBidi, 0xa9b4, 0xa9b5, true);
			setRange(isStrongBidi, 0xa9ba, 0xa9bb, true);
			setRange(isStrongBidi, 0xa9bd, 0xa9cd, true);
			setRange(isStrongBidi, 0xa9cf, 0xa9d9, true);
			setRange(isStrongBidi, 0xa9de, 0xa9df, true);
			setRange(isStrongBidi, 0xaa00, 0xaa28, true);
			setRange(isStrongBidi, 0xaa2f, 0xaa30, true);
			setRange(isStrongBidi, 0xaa33, 0xaa34, true);
			setRange(isStrongBidi, 0xaa40, 0xaa42, true);
			setRange(isStrongBidi, 0xaa44, 0xaa4b, true);
			setRange(isStrongBidi, 0xaa4d, 0xaa4d, true);
			setRange(isStrongBidi, 0xaa50, 0xaa59, true);
			setRange(isStrongBidi, 0xaa5c, 0xaa7b, true);
			setRange(isStrongBidi, 0xaa80, 0xaaaf, true);
			setRange(isStrongBidi, 0xaab1, 0xaab1, true);
			setRange(isStrongBidi, 0xaab5, 0xaab6, true);
			setRange(isStrongBidi, 0xaab9, 0xaabd, true);
			setRange(isStrongBidi, 0xaac0, 0xaac0, true);
			setRange(isStrongBidi, 0xaac2, 0xaac2, true);
			setRange(isStrongBidi, 0xaadb, 0xaadf, true);
			setRange(isStrongBidi, 0xabc0, 0xabe4, true);
			setRange(isStrongBidi, 0xabe6, 0xabe7, true);
			setRange(isStrongBidi, 0xabe9, 0xabec, true);
			setRange(isStrongBidi, 0xabf0, 0xabf9, true);
			// Hangul syllables: 0xd7a3 − 0xac00 + 1 = 11172 code units.
			setRange(isStrongBidi, 0xac00, 0xd7a3, true);
			setRange(isStrongBidi, 0xd7b0, 0xd7c6, true);
			setRange(isStrongBidi, 0xd7cb, 0xd7fb, true);
			setRange(isStrongBidi, 0xd800, 0xd800, true);
			setRange(isStrongBidi, 0xdb7f, 0xdb80, true);
			setRange(isStrongBidi, 0xdbff, 0xdc00, true);
			// 0xf8ff is set by both this call and the next. Since every call writes true, the
			// overlap and the order of the two calls change nothing.
			setRange(isStrongBidi, 0xdfff, 0xf8ff, true);
			setRange(isStrongBidi, 0xf8ff, 0xfa2d, true);
			// Together with the end of the previous call, these two runs cover the CJK
			// compatibility ideographs. The code units 0xfa2e–0xfa2f and 0xfa6e–0xfa6f stay false.
			setRange(isStrongBidi, 0xfa30, 0xfa6d, true);
			setRange(isStrongBidi, 0xfa70, 0xfad9, true);
			// Latin ligatures at 0xfb00–0xfb06 and Armenian ligatures at 0xfb13–0xfb17, followed
			// by Hebrew presentation forms set in pieces from 0xfb1d.
			setRange(isStrongBidi, 0xfb00, 0xfb06, true);
			setRange(isStrongBidi, 0xfb13, 0xfb17, true);
			setRange(isStrongBidi, 0xfb1d, 0xfb1d, true);
			setRange(isStrongBidi, 0xfb1f, 0xfb28, true);
			setRange(isStrongBidi, 0xfb2a, 0xfb36, true);
			setRange(isStrongBidi, 0xfb38, 0xfb3c, true);
			setRange(isStrongBidi, 0xfb3e, 0xfb3e, true);
			setRange(isStrongBidi, 0xfb40, 0xfb41, true);
			setRange(isStrongBidi, 0xfb43, 0xfb44, true);
			// Runs from the last Hebrew presentation forms into Arabic Presentation Forms-A, which
			// continues in the calls below.
			setRange(isStrongBidi, 0xfb46, 0xfbb1, true);
			setRange(isStrongBidi, 0xfbd3, 0xfd3d, true);
			setRange(isStrongBidi, 0xfd50, 0xfd8f, true);
			setRange(isStrongBidi, 0xfd92, 0xfdc7, true);
			setRange(isStrongBidi, 0xfdf0, 0xfdfc, true);
			// Arabic Presentation Forms-B, with 0xfe75 left false. The byte order mark 0xfeff lies
			// past 0xfefc and stays false.
			setRange(isStrongBidi, 0xfe70, 0xfe74, true);
			setRange(isStrongBidi, 0xfe76, 0xfefc, true);
			// Fullwidth Latin letters, the wide forms of A–Z and a–z. The fullwidth digits
			// 0xff10–0xff19 stay false.
			setRange(isStrongBidi, 0xff21, 0xff3a, true);
			setRange(isStrongBidi, 0xff41, 0xff5a, true);
			// Halfwidth katakana and Hangul in runs. The last set code unit is 0xffdc, so
			// everything above it, including 0xfffd, reads false.
			setRange(isStrongBidi, 0xff66, 0xffbe, true);
			setRange(isStrongBidi, 0xffc2, 0xffc7, true);
			setRange(isStrongBidi, 0xffca, 0xffcf, true);
			setRange(isStrongBidi, 0xffd2, 0xffd7, true);
			setRange(isStrongBidi, 0xffda, 0xffdc, true);
		}
		
		/// <summary>
		/// Filled during static initialization of the class, before any code can read it, so every
		/// caller shares one fully built table. After construction the BitArray is only read.
		/// </summary>
		public static CharacterInfo Instance = new CharacterInfo();
	}
}
