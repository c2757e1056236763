using System;

namespace Uniscribe
{
	/// <summary>
	/// Character format of one character of the edited text: its font index (bold, italic and
	/// underline are bits 0-2 of it, as in EditBoxOptions.FontIndex), spelling mark, highlight layers,
	/// direction and the flags the item analysis sets.
	/// </summary>
	[Serializable]
	public struct Attr
	{
		/// <summary>
		/// Bits that Bit and AttrStatus read and write one at a time.
		/// </summary>
		public enum Bits
		{
			Bold,
			Italic,
			Underline,
			Curly,
			Highlight1,
			Highlight2,
			Highlight3,
			Highlight4,
		}

		/// <summary>
		/// Index into the font list: bit 0 bold, bit 1 italic, bit 2 underline.
		/// </summary>
		public uint font;
		/// <summary>
		/// Marked as a spelling error (drawn with a curly underline).
		/// </summary>
		public bool curly;
		/// <summary>
		/// One bit per highlight layer, layer 0 in bit 0.
		/// </summary>
		public byte highlight;

		// Direction: fRTL is the character's direction, fRTLForce keeps it against the analysis.
		public bool fRTL;
		public bool fRTLForce;
		public bool fBidiStrong;

		// Set by the analysis.
		public bool itemStart;
		public ushort scNo;
		public bool fPunct;
		public bool fH7;
		public bool CJK;
		public bool fCJKBreak;
		public bool fCJK_OP;
		public bool fCJK_CL;

		public bool bold { get { return (font & 1) != 0; } set { _FontBit(0, value); } }
		public bool italic { get { return (font & 2) != 0; } set { _FontBit(1, value); } }
		public bool underline { get { return (font & 4) != 0; } set { _FontBit(2, value); } }

		void _FontBit(int n, bool value)
		{
			BitField.setbit(ref font, n, value);
		}

		public bool Bit(Bits bit)
		{
			switch (bit)
			{
				case Bits.Bold: return bold;
				case Bits.Italic: return italic;
				case Bits.Underline: return underline;
				case Bits.Curly: return curly;
				default: return BitField.getbit(highlight, bit - Bits.Highlight1);
			}
		}

		public void Bit(Bits bit, bool value)
		{
			switch (bit)
			{
				case Bits.Bold: bold = value; break;
				case Bits.Italic: italic = value; break;
				case Bits.Underline: underline = value; break;
				case Bits.Curly: curly = value; break;
				default: BitField.setbit(ref highlight, bit - Bits.Highlight1, value); break;
			}
		}

		public static Attr Default()
		{
			return new Attr();
		}

		public static Attr[] DefaultFormatting(int len)
		{
			Attr[] ret = new Attr[len];
			for (int i = 0; i < len; i++) ret[i] = Default();
			return ret;
		}

		public static bool operator ==(Attr a, Attr b)
		{
			return a.font == b.font && a.curly == b.curly && a.highlight == b.highlight
				&& a.fRTL == b.fRTL && a.fRTLForce == b.fRTLForce && a.fBidiStrong == b.fBidiStrong
				&& a.itemStart == b.itemStart && a.scNo == b.scNo && a.fPunct == b.fPunct && a.fH7 == b.fH7
				&& a.CJK == b.CJK && a.fCJKBreak == b.fCJKBreak && a.fCJK_OP == b.fCJK_OP && a.fCJK_CL == b.fCJK_CL;
		}

		public static bool operator !=(Attr a, Attr b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Attr && this == (Attr)obj;
		}

		public override int GetHashCode()
		{
			return (int)font ^ (highlight << 3) ^ (curly ? 1 << 11 : 0) ^ (fRTL ? 1 << 12 : 0) ^ (scNo << 16);
		}
	}
}
