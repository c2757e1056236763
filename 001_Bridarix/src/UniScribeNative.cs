/*
 * Declares managed mirrors of the bit-packed Uniscribe structures and P/Invoke entry points into
 * Usp10.dll for itemizing, ordering, shaping, placing, drawing, hit-testing and breaking complex
 * text. Each struct keeps its flags in one or two integer words, and each property reads or writes
 * one bit or field of that word through BitField, so the struct stays the size the native side
 * expects. A caller itemizes a string into runs and orders them with ScriptLayout. It then shapes
 * and places each run and draws or hit-tests it, passing one script cache handle through those
 * calls and freeing it with ScriptFreeCache at the end.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Packed into a single ushort so it matches the 16-bit state passed to ScriptItemize and embedded
/// in ScriptAnalysis.
/// </summary>
public struct ScriptState
{
	/// <summary>
	/// A 5-bit level plus eight flags fill bits 0 to 12; bits 13 to 15 have no property here.
	/// </summary>
	public ushort bits;
	/// <summary>
	/// Uses the field starting at bit 0 with width 5, so only levels 0 to 31 fit; e.g. level 2 with
	/// fOverrideDirection set gives bits 0x22.
	/// </summary>
	public ushort uBIDILevel
	{
		get
		{
			return BitField.getfield(bits, 0, 5);
		}
		set
		{
			BitField.setfield(ref bits, 0, 5, value);
		}
	}

	public bool fOverrideDirection
	{
		get
		{
			return BitField.getbit(bits, 5);
		}
		set
		{
			BitField.setbit(ref bits, 5, value);
		}
	}

	public bool fInhibitSymSwap
	{
		get
		{
			return BitField.getbit(bits, 6);
		}
		set
		{
			BitField.setbit(ref bits, 6, value);
		}
	}

	public bool fCharShape
	{
		get
		{
			return BitField.getbit(bits, 7);
		}
		set
		{
			BitField.setbit(ref bits, 7, value);
		}
	}

	public bool fDigitSubstitute
	{
		get
		{
			return BitField.getbit(bits, 8);
		}
		set
		{
			BitField.setbit(ref bits, 8, value);
		}
	}

	public bool fInhibitLigate
	{
		get
		{
			return BitField.getbit(bits, 9);
		}
		set
		{
			BitField.setbit(ref bits, 9, value);
		}
	}

	public bool fDisplayZWG
	{
		get
		{
			return BitField.getbit(bits, 10);
		}
		set
		{
			BitField.setbit(ref bits, 10, value);
		}
	}

	public bool fArabicNumContext
	{
		get
		{
			return BitField.getbit(bits, 11);
		}
		set
		{
			BitField.setbit(ref bits, 11, value);
		}
	}

	public bool fGcpClusters
	{
		get
		{
			return BitField.getbit(bits, 12);
		}
		set
		{
			BitField.setbit(ref bits, 12, value);
		}
	}
}

/// <summary>
/// Describes one run and is passed by reference to shaping, placement, drawing, hit-testing and
/// breaking; ScriptShape and ScriptPlace take it [In, Out], so anything they write back lands in
/// the caller's variable.
/// </summary>
public struct ScriptAnalysis
{
	/// <summary>
	/// Value of eScript meaning no script was assigned; a zeroed ScriptAnalysis carries it.
	/// </summary>
	public const int SCRIPT_UNDEFINED					= 0;

	// bit field -- 0x'EFG where E = eScript, F = fRTL, G = fLayoutRTL
	public ushort bits;

	/// <summary>
	/// Declared after bits so the struct lays out as two consecutive 16-bit words when marshaled;
	/// reordering the fields changes what the native side reads.
	/// </summary>
	public ScriptState state;

	// bit field -- lower 10 bits
	public ushort eScript
	{
		// The 10-bit width admits script numbers 0 to 1023, and fRTL starts right above it at bit
		// 10.
		get
		{
			return BitField.getfield(bits, 0, 10);
		}
		set
		{
			BitField.setfield(ref bits, 0, 10, value);
		}
	}

	// bit field -- 1 bit
	public bool fRTL
	{
		get
		{
			return BitField.getbit(bits, 10);
		}
		set
		{
			BitField.setbit(ref bits, 10, value);
		}
	}

	// bit field -- 1 bit
	public bool fLayoutRTL
	{
		get
		{
			return BitField.getbit(bits, 11);
		}
		set
		{
			BitField.setbit(ref bits, 11, value);
		}
	}

	// bit field -- 1 bit
	public bool fLinkBefore
	{
		get
		{
			return BitField.getbit(bits, 12);
		}
		set
		{
			BitField.setbit(ref bits, 12, value);
		}
	}

	// bit field -- 1 bit
	public bool fLinkAfter
	{
		get
		{
			return BitField.getbit(bits, 13);
		}
		set
		{
			BitField.setbit(ref bits, 13, value);
		}
	}

	// bit field -- 1 bit
	public bool fLogicalOrder
	{
		get
		{
			return BitField.getbit(bits, 14);
		}
		set
		{
			BitField.setbit(ref bits, 14, value);
		}
	}

	// bit field -- 1 bit
	public bool fNoGlyphIndex
	{
		get
		{
			return BitField.getbit(bits, 15);
		}
		set
		{
			BitField.setbit(ref bits, 15, value);
		}
	}
}

/// <summary>
/// Holds one 16-bit word per glyph; ScriptShape fills an array of these and placement and
/// hit-testing read it back, so the array must match the glyph count.
/// </summary>
public struct ScriptVisAttr
{
	// bit field -- 0x'0000 where 0 = uJustification
	public ushort bits;

	// bit field -- lower 4 bits
	public ushort uJustification
	{
		get
		{
			// Width 4 limits the justification class to 0..15; bits 7 to 15 of the word have no
			// property.
			return BitField.getfield(bits, 0, 4);
		}
		set
		{
			BitField.setfield(ref bits, 0, 4, value);
		}
	}

	// bit field -- bit 4
	public bool fClusterStart
	{
		get
		{
			return BitField.getbit(bits, 4);
		}
		set
		{
			BitField.setbit(ref bits, 4, value);
		}
	}

	// bit field -- bit 5
	public bool fDiacritic
	{
		get
		{
			return BitField.getbit(bits, 5);
		}
		set
		{
			BitField.setbit(ref bits, 5, value);
		}
	}

	// bit field -- bit 6
	public bool fZeroWidth
	{
		get
		{
			return BitField.getbit(bits, 6);
		}
		set
		{
			BitField.setbit(ref bits, 6, value);
		}
	}
}

/// <summary>
/// Passed by reference into ScriptItemize; a zeroed value leaves every flag off and the default
/// language 0.
/// </summary>
public struct ScriptControl
{
	// bit field -- 0x'ABCDEEEE where A = fMergeNeutralItems, B = fLegacyBIDIClass, C = fNumericOverride, D = fNeutralOverride, E = uDefaultLanguage
	public uint bits;

	// bit field -- lower 16 bits
	public uint uDefaultLanguage
	{
		get
		{
			// Occupies the low 16 bits; the flags follow at bits 16 to 24, and bits 25 to 31 have
			// no property.
			return BitField.getfield(bits, 0, 16);
		}
		set
		{
			BitField.setfield(ref bits, 0, 16, value);
		}
	}

	// bit field -- 1 bit
	public bool fContextDigits
	{
		get
		{
			return BitField.getbit(bits, 16);
		}
		set
		{
			BitField.setbit(ref bits, 16, value);
		}
	}

	// bit field -- 1 bit
	public bool fInvertPreBoundDir
	{
		get
		{
			return BitField.getbit(bits, 17);
		}
		set
		{
			BitField.setbit(ref bits, 17, value);
		}
	}

	// bit field -- 1 bit
	public bool fInvertPostBoundDir
	{
		get
		{
			return BitField.getbit(bits, 18);
		}
		set
		{
			BitField.setbit(ref bits, 18, value);
		}
	}

	// bit field -- 1 bit
	public bool fLinkStringBefore
	{
		get
		{
			return BitField.getbit(bits, 19);
		}
		set
		{
			BitField.setbit(ref bits, 19, value);
		}
	}

	// bit field -- 1 bit
	public bool fLinkStringAfter
	{
		get
		{
			return BitField.getbit(bits, 20);
		}
		set
		{
			BitField.setbit(ref bits, 20, value);
		}
	}

	// bit field -- 1 bit
	public bool fNeutralOverride
	{
		get
		{
			return BitField.getbit(bits, 21);
		}
		set
		{
			BitField.setbit(ref bits, 21, value);
		}
	}

	// bit field -- 1 bit
	public bool fNumericOverride
	{
		get
		{
			return BitField.getbit(bits, 22);
		}
		set
		{
			BitField.setbit(ref bits, 22, value);
		}
	}

	// bit field -- 1 bit
	public bool fLegacyBIDIClass
	{
		get
		{
			return BitField.getbit(bits, 23);
		}
		set
		{
			BitField.setbit(ref bits, 23, value);
		}
	}

	// bit field -- 1 bit
	public bool fMergeNeutralItems
	{
		get
		{
			return BitField.getbit(bits, 24);
		}
		set
		{
			BitField.setbit(ref bits, 24, value);
		}
	}
}

/// <summary>
/// Two 32-bit words: bits1 holds the language, charset and the first flags, and bits2 holds the
/// rest.
/// </summary>
public struct ScriptProperties
{
	/// <summary>
	/// Setting langid to 9 and fComplex to true yields 0x00020009 here.
	/// </summary>
	public uint bits1;
	
	/// <summary>
	/// Only its low five bits are read or written through the properties below.
	/// </summary>
	public uint bits2;

	// bit field -- lower 16 bits
	public ushort langid
	{
		get
		{
			// The cast to ushort loses nothing because the field is 16 bits wide.
			return (ushort)BitField.getfield(bits1, 0, 16);
		}
		set
		{
			BitField.setfield(ref bits1, 0, 16, value);
		}
	}

	// bit field -- 1 bit
	public bool fNumeric
	{
		get
		{
			return BitField.getbit(bits1, 16);
		}
		set
		{
			BitField.setbit(ref bits1, 16, value);
		}
	}

	// bit field -- 1 bit
	public bool fComplex
	{
		get
		{
			return BitField.getbit(bits1, 17);
		}
		set
		{
			BitField.setbit(ref bits1, 17, value);
		}
	}

	// bit field -- 1 bit
	public bool fNeedsWordBreaking
	{
		get
		{
			return BitField.getbit(bits1, 18);
		}
		set
		{
			BitField.setbit(ref bits1, 18, value);
		}
	}

	// bit field -- 1 bit
	public bool fNeedsCaretInfo
	{
		get
		{
			return BitField.getbit(bits1, 19);
		}
		set
		{
			BitField.setbit(ref bits1, 19, value);
		}
	}

	// bit field -- bits 20 to 27
	public byte bCharSet
	{
		get
		{
			// The field is 8 bits wide, so the byte cast is lossless; e.g. charset 2 is stored as
			// 0x00200000 in bits1.
			return (byte)BitField.getfield(bits1, 20, 8);
		}
		set
		{
			BitField.setfield(ref bits1, 20, 8, value);
		}
	}

	// bit field -- bit 28
	public bool fControl
	{
		get
		{
			return BitField.getbit(bits1, 28);
		}
		set
		{
			BitField.setbit(ref bits1, 28, value);
		}
	}

	// bit field -- bit 29
	public bool fPrivateUseArea
	{
		get
		{
			return BitField.getbit(bits1, 29);
		}
		set
		{
			BitField.setbit(ref bits1, 29, value);
		}
	}

	// bit field -- bit 30
	public bool fNeedsCharacterJustify
	{
		get
		{
			return BitField.getbit(bits1, 30);
		}
		set
		{
			BitField.setbit(ref bits1, 30, value);
		}
	}

	// bit field -- bit 31
	public bool fInvalidGlyph
	{
		get
		{
			return BitField.getbit(bits1, 31);
		}
		set
		{
			BitField.setbit(ref bits1, 31, value);
		}
	}

	// bit field -- bit 0
	public bool fInvalidLogAttr
	{
		// First flag of the second word, so it uses bit 0 of bits2 instead of continuing in bits1.
		get
		{
			return BitField.getbit(bits2, 0);
		}
		set
		{
			BitField.setbit(ref bits2, 0, value);
		}
	}

	// bit field -- bit 1
	public bool fCDM		// ver 1.4+ only
	{
		get
		{
			return BitField.getbit(bits2, 1);
		}
		set
		{
			BitField.setbit(ref bits2, 1, value);
		}
	}

	// bit field -- bit 2
	public bool fAmbiguousCharSet		// ver 1.6+ only
	{
		get
		{
			return BitField.getbit(bits2, 2);
		}
		set
		{
			BitField.setbit(ref bits2, 2, value);
		}
	}

	// bit field -- bit 3
	public bool fClusterSizeVaries
	{
		get
		{
			return BitField.getbit(bits2, 3);
		}
		set
		{
			BitField.setbit(ref bits2, 3, value);
		}
	}
	
	// bit field -- bit 4
	public bool fRejectInvalid
	{
		get
		{
			return BitField.getbit(bits2, 4);
		}
		set
		{
			BitField.setbit(ref bits2, 4, value);
		}
	}
}

/// <summary>
/// ScriptBreak writes an array of these, one byte per character of the text it is given; bits 5 to
/// 7 have no property.
/// </summary>
public struct ScriptLogAttr
{
	// bit field -- 0xFEDCB where B = fSoftBreak, C = fWhiteSpace, D = fCharStop, E = fWordStop, F = fInvalid
	public byte bits;

	// bit field -- bit 0
	public bool fSoftBreak
	{
		get
		{
			return BitField.getbit(bits, 0);
		}
		set
		{
			BitField.setbit(ref bits, 0, value);
		}
	}

	// bit field -- bit 1
	public bool fWhiteSpace
	{
		get
		{
			return BitField.getbit(bits, 1);
		}
		set
		{
			BitField.setbit(ref bits, 1, value);
		}
	}

	// bit field -- bit 2
	public bool fCharStop
	{
		get
		{
			return BitField.getbit(bits, 2);
		}
		set
		{
			BitField.setbit(ref bits, 2, value);
		}
	}

	// bit field -- bit 3
	public bool fWordStop
	{
		get
		{
			return BitField.getbit(bits, 3);
		}
		set
		{
			BitField.setbit(ref bits, 3, value);
		}
	}

	// bit field -- bit 4
	public bool fInvalid
	{
		get
		{
			return BitField.getbit(bits, 4);
		}
		set
		{
			BitField.setbit(ref bits, 4, value);
		}
	}
}

/// <summary>
/// Each method returns the native HRESULT as an IntPtr. Zero means success, and callers must test
/// the value because these imports keep the native signature and raise no exception on failure.
/// </summary>
public class UniScribe
{
	/// <summary>
	/// Items needs room for at least MaxItems entries, and CItems receives how many items were
	/// produced; CharSet.Unicode marshals the text as UTF-16.
	/// </summary>
	[DllImport("Usp10.dll", CharSet = CharSet.Unicode)]
	public static extern IntPtr ScriptItemize ([In] string Text, 
											   Int32 CText,
											   Int32 MaxItems,
											   [In] ref ScriptControl Control,
											   [In] ref ScriptState State,
											   [In, Out] ScriptItem[] Items,
											   [In, Out] ref UInt32 CItems);

	/// <summary>
	/// Levels holds one embedding level per run and VisualToLogical receives cRuns indices; optNull
	/// is the logical-to-visual output and is passed IntPtr.Zero when that map is not wanted.
	/// </summary>
	[DllImport("Usp10.dll", CharSet = CharSet.Unicode)]
	public static extern IntPtr ScriptLayout (Int32 cRuns,
											  Byte[] Levels,
											  [In, Out] Int32[] VisualToLogical,
											  IntPtr optNull);

	/// <summary>
	/// ScriptCache is updated in place, so the same variable must go on to ScriptPlace,
	/// ScriptTextOut and finally ScriptFreeCache. OutGlyphs and SVA need CMaxGlyphs entries and
	/// LogClust needs CText, while CGlyphs receives the glyph count that sizes the placement
	/// arrays.
	/// </summary>
	[DllImport("Usp10.dll", CharSet = CharSet.Unicode)]
	public static extern IntPtr ScriptShape (IntPtr HDC,
											[In, Out] ref IntPtr ScriptCache,
											String Text,
											Int32 CText,
											Int32 CMaxGlyphs,
											[In, Out]	ref ScriptAnalysis SA,
											[In, Out] ushort[] OutGlyphs,
											[In, Out] ushort[] LogClust,
											[In, Out] ScriptVisAttr[] SVA,
											[In, Out] ref UInt32 CGlyphs);

	/// <summary>
	/// Takes the glyphs, count and SVA that ScriptShape produced for the same run and analysis;
	/// IAdvance and Goffset need cGlyphs entries, and Abc receives the run's overall widths.
	/// </summary>
	[DllImport("Usp10.dll", CharSet = CharSet.Unicode)]
	public static extern IntPtr ScriptPlace (IntPtr HDC,
											[In, Out]	ref IntPtr ScriptCache,
											ushort[] Glyphs,
											UInt32 cGlyphs,
											ScriptVisAttr[] SVA,
											[In, Out] ref ScriptAnalysis SA,
											[In, Out] int[] IAdvance,
											[In, Out] GOffset[] Goffset,
											[In, Out] ref ABC Abc);

	/// <summary>
	/// Glyph, advance and offset arguments are raw pointers, so callers must pin their arrays with
	/// fixed for the whole call; optRECT and optInt32Array take IntPtr.Zero when no clip rectangle
	/// or justified advances are used.
	/// </summary>
	[DllImport("Usp10.dll", CharSet = CharSet.Unicode)]
	unsafe public static extern IntPtr ScriptTextOut (IntPtr hdc, 
											[In, Out]		ref	IntPtr scriptCache, 
															Int32	 x, 
															Int32	 y, 
															UInt32 fuOptions, 
															IntPtr optRECT, 
												[In]		ref	ScriptAnalysis SA, 
															IntPtr	 mustBe0_1, // Must be 0
															Int32	 mustBe0_2, // Must be 0
															ushort *glyphs, 
															UInt32 cGlyphs, 
															Int32 *iAdvance, 
															IntPtr optInt32Array,
															GOffset *gOffset);

	/// <summary>
	/// Maps a pixel offset within a run back to a character position using the shaping and
	/// placement arrays of that run; Trailing tells whether the point lies past the leading edge of
	/// that character.
	/// </summary>
	[DllImport("Usp10.dll", CharSet = CharSet.Unicode)]
	public static extern IntPtr ScriptXtoCP (Int32 iX,
											Int32 cChars,
											UInt32 cGlyphs,
											UInt16[] LogClust,
											ScriptVisAttr[] SVA,
											Int32[] Advance,
											[In]	ref ScriptAnalysis SA,
											out		Int32 CP,
											out		Int32 Trailing);

	/// <summary>
	/// Inverse of ScriptXtoCP: bTrailing is a 0 or 1 flag selecting the leading or trailing edge of
	/// iCP, and X receives the offset from the run start.
	/// </summary>
	[DllImport("Usp10.dll", CharSet = CharSet.Unicode)]
	public static extern IntPtr ScriptCPtoX (Int32 iCP,
											Int32 bTrailing,
											Int32 cChars,
											UInt32 cGlyphs,
											UInt16[] LogClust,
											ScriptVisAttr[] SVA,
											Int32[] Advance,
											ref ScriptAnalysis SA,
											out Int32 X);

	/// <summary>
	/// SLA must point at a pinned buffer of at least CText one-byte entries, which the call fills.
	/// </summary>
	[DllImport("Usp10.dll", CharSet = CharSet.Unicode)]
	unsafe public static extern IntPtr ScriptBreak (String Text,
													Int32 CText,
											[In]	ref ScriptAnalysis SA,
													ScriptLogAttr *SLA);

	// Ver 1.3+ only
	[DllImport("Usp10.dll", CharSet = CharSet.Unicode)]
	public static extern IntPtr ScriptFreeCache (
											[In, Out] ref	IntPtr /* SCRIPT_CACHE * */ scriptCache);

	// Ver 1.4+ only
	[DllImport("Usp10.dll", CharSet = CharSet.Unicode)]
	unsafe public static extern IntPtr ScriptGetProperties (
											ScriptProperties*** ppSp,
											[In] ref Int32	numScripts);
}
