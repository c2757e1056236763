using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading;
using Bridarix.EditBox;

namespace Uniscribe
{
	/// <summary>
	/// One analysed run of the text, in one direction, script and font: its characters with their
	/// attributes and break flags, its glyphs from ScriptShape and ScriptPlace, and the parts it is
	/// laid out in (more than one when BreakLongLines splits it over lines). A tag placeholder is an
	/// item of its own, one glyph as wide as the tag's image. Character indexes (charIX) count from
	/// the item's start; Pos places the item in the text.
	/// </summary>
	internal class Item : IDisposable, ICloneable
	{
		const int E_PENDING = unchecked((int)0x8000000A);
		internal const int E_OUTOFMEMORY = unchecked((int)0x8007000E);

		static int _lastID;

		/// <summary>
		/// Unique per item and per clone; spelling results find their item by it.
		/// </summary>
		internal int _ID;
		/// <summary>
		/// The parts in line order; X and Y are set by SetXY.
		/// </summary>
		internal List<LinePart> _parts = new List<LinePart>();
		// First and end (exclusive) character of each part.
		List<int> _partStart = new List<int>();
		List<int> _partEnd = new List<int>();

		int _pos;
		string _text;
		ScriptAnalysis _sa;
		Attr[] _attrs;
		ScriptLogAttr[] _logAttrs;
		InlineObject _tag;

		// Shaping results, glyphs in visual order.
		ushort[] _glyphs = new ushort[0];
		ushort[] _clust;
		ScriptVisAttr[] _sva = new ScriptVisAttr[0];
		int[] _advances = new int[0];
		GOffset[] _goffsets = new GOffset[0];
		uint _cGlyphs;
		// Glyph range [start, end) of each character's cluster, and a character of each glyph.
		int[] _charGStart, _charGEnd, _glyphChar;

		int _font;
		int _lineHeight;
		int _selStart, _selEnd;
		bool _truncated;
		bool _lineStart;
		bool _eol;
		int _line;

		/// <summary>
		/// The item's characters are text[pos, pos + text.Length) of the analysed text, whose attrs and
		/// logAttrs are given whole; a placeholder item takes the tag standing at pos.
		/// </summary>
		public Item(int pos, string text, ScriptAnalysis sa, Attr[] attrs, ScriptLogAttr[] logAttrs, InlineObject[] tags)
		{
			_ID = Interlocked.Increment(ref _lastID);
			_pos = pos;
			_text = text;
			_sa = sa;
			_attrs = new Attr[text.Length];
			Array.Copy(attrs, pos, _attrs, 0, text.Length);
			_logAttrs = new ScriptLogAttr[text.Length];
			Array.Copy(logAttrs, pos, _logAttrs, 0, text.Length);
			if (text == "\ufffc" && tags != null)
				foreach (InlineObject tag in tags)
					if (tag.Pos == pos) { _tag = tag; break; }
			_font = (int)_attrs[0].font;
			_clust = new ushort[text.Length];
			_BuildClusters();
		}

		public void Dispose()
		{
			if (_tag != null) _tag.DisposeImage();
		}

		/// <summary>
		/// Deep copy with a new ID: attributes, break flags and tag are the clone's own.
		/// </summary>
		public object Clone()
		{
			Item ret = (Item)MemberwiseClone();
			ret._ID = Interlocked.Increment(ref _lastID);
			ret._attrs = (Attr[])_attrs.Clone();
			ret._logAttrs = (ScriptLogAttr[])_logAttrs.Clone();
			if (_tag != null) ret._tag = (InlineObject)_tag.Clone();
			ret._parts = new List<LinePart>(_parts);
			ret._partStart = new List<int>(_partStart);
			ret._partEnd = new List<int>(_partEnd);
			return ret;
		}

		#region Text and attributes
		public int Pos { get { return _pos; } set { _pos = value; } }
		public int Len { get { return _text.Length; } }
		public string Text { get { return _text; } }
		public bool IsTag { get { return _tag != null; } }
		public InlineObject ItemTag { get { return _tag; } }
		/// <summary>
		/// Embedding level; odd levels run right to left.
		/// </summary>
		public byte BIDI { get { return (byte)_sa.state.uBIDILevel; } }
		public bool RTL { get { return (BIDI % 2) == 1; } }
		/// <summary>
		/// Index in the font list, set by ShapeAndPlaceItem.
		/// </summary>
		public int Font { get { return _font; } }

		public Attr Attr(int charIX) { return _attrs[charIX]; }
		/// <summary>
		/// The item's own attributes; changes to its elements change the item.
		/// </summary>
		public Attr[] AttrList() { return _attrs; }
		public bool CharStop(int charIX) { return _logAttrs[charIX].fCharStop; }
		public bool WordStop(int charIX) { return _logAttrs[charIX].fWordStop; }
		public bool Whitespace(int charIX) { return _logAttrs[charIX].fWhiteSpace; }

		/// <summary>
		/// The text as shaped: with showNonPrintable spaces, no-break spaces, tabs and CRs become
		/// visible marks, otherwise tabs and CRs take a space's place.
		/// </summary>
		public string ReplaceWS(bool showNonPrintable)
		{
			if (IsTag) return _text;
			StringBuilder sb = new StringBuilder(_text);
			for (int i = 0; i < sb.Length; i++)
			{
				switch (sb[i])
				{
					case ' ': if (showNonPrintable) sb[i] = '\u00b7'; break;
					case '\u00a0': if (showNonPrintable) sb[i] = '\u00b0'; break;
					case '\t': sb[i] = showNonPrintable ? '\u2192' : ' '; break;
					case '\r': sb[i] = showNonPrintable ? '\u00b6' : ' '; break;
				}
			}
			return sb.ToString();
		}
		#endregion

		#region Spelling
		/// <summary>
		/// Marked as misspelt: every character has the curly mark. Setting marks or clears them all.
		/// </summary>
		public bool Curly
		{
			get
			{
				foreach (Attr a in _attrs) if (!a.curly) return false;
				return _attrs.Length > 0;
			}
			set
			{
				for (int i = 0; i < _attrs.Length; i++) _attrs[i].curly = value;
			}
		}

		/// <summary>
		/// Only some characters carry the mark, so it came from elsewhere than a check of this
		/// item and the item needs checking.
		/// </summary>
		public bool CurlyDirty
		{
			get
			{
				bool any = false, all = true;
				foreach (Attr a in _attrs) { any |= a.curly; all &= a.curly; }
				return any && !all;
			}
		}
		#endregion

		#region Shaping and breaking
		static int _HR(IntPtr hr)
		{
			return unchecked((int)hr.ToInt64());
		}

		/// <summary>
		/// Shapes and places the text (ReplaceWS's form of the item's text) with the item's font,
		/// or makes the tag's image, and lays the item out as one part.
		/// </summary>
		public void ShapeAndPlaceItem(string text, int lineHeight, UniscribeFont[] fonts, EditBoxOptions options, bool gRTL)
		{
			_lineHeight = lineHeight;
			_font = (int)_attrs[0].font;
			if (fonts.Length > 8 && _AllCJK()) _font += 8;
			if (_font >= fonts.Length) _font = 0;
			UniscribeFont f = fonts[_font];
			int len = text.Length;
			if (IsTag)
			{
				if (!_tag.HasImage(fonts[0].font, lineHeight)) _tag.CreateImage(fonts[0].font, lineHeight, options);
				_cGlyphs = 1;
				_glyphs = new ushort[1];
				_clust = new ushort[1];
				_sva = new ScriptVisAttr[1];
				_sva[0].fClusterStart = true;
				_advances = new int[] { _tag.Image.Width };
				_goffsets = new GOffset[1];
			}
			else
			{
				int max = len * 3 / 2 + 16;
				int hr;
				while (true)
				{
					ushort[] glyphs = new ushort[max];
					ushort[] clust = new ushort[len];
					ScriptVisAttr[] sva = new ScriptVisAttr[max];
					uint cGlyphs = 0;
					hr = _HR(UniScribe.ScriptShape(IntPtr.Zero, ref f.cache, text, len, max, ref _sa, glyphs, clust, sva, ref cGlyphs));
					if (hr == E_PENDING)
						hr = _HR(f.WithDC(delegate(IntPtr hdc) { return UniScribe.ScriptShape(hdc, ref f.cache, text, len, max, ref _sa, glyphs, clust, sva, ref cGlyphs); }));
					if (hr == E_OUTOFMEMORY) { max *= 2; continue; }
					// A font without the script's glyphs still shows the characters' default glyphs.
					if (hr == USPErrors.USP_E_SCRIPT_NOT_IN_FONT && _sa.eScript != ScriptAnalysis.SCRIPT_UNDEFINED)
					{
						_sa.eScript = ScriptAnalysis.SCRIPT_UNDEFINED;
						continue;
					}
					_glyphs = glyphs; _clust = clust; _sva = sva; _cGlyphs = hr == 0 ? cGlyphs : 0;
					break;
				}
				int[] advances = new int[Math.Max(1, _cGlyphs)];
				GOffset[] goffsets = new GOffset[advances.Length];
				ABC abc = new ABC();
				if (_cGlyphs > 0)
				{
					hr = _HR(UniScribe.ScriptPlace(IntPtr.Zero, ref f.cache, _glyphs, _cGlyphs, _sva, ref _sa, advances, goffsets, ref abc));
					if (hr == E_PENDING)
						hr = _HR(f.WithDC(delegate(IntPtr hdc) { return UniScribe.ScriptPlace(hdc, ref f.cache, _glyphs, _cGlyphs, _sva, ref _sa, advances, goffsets, ref abc); }));
					if (hr != 0) _cGlyphs = 0;
				}
				_advances = advances;
				_goffsets = goffsets;
				if (_cGlyphs == 0) _clust = new ushort[len];
			}
			_BuildClusters();
			_parts.Clear(); _partStart.Clear(); _partEnd.Clear();
			_AddPart(0, Len);
		}

		bool _AllCJK()
		{
			foreach (Attr a in _attrs) if (!a.CJK) return false;
			return true;
		}

		/// <summary>
		/// Works out each character's glyph range from the cluster map. Glyph indexes of a
		/// left-to-right run grow with the characters, so a cluster runs from its entry to the next
		/// cluster's; in a right-to-left run they fall, and a cluster's entry is its last glyph.
		/// </summary>
		void _BuildClusters()
		{
			int len = Len;
			_charGStart = new int[len];
			_charGEnd = new int[len];
			_glyphChar = new int[_cGlyphs];
			List<int> starts = new List<int>();
			for (int i = 0; i < len && _cGlyphs > 0; i++) if (!starts.Contains(_clust[i])) starts.Add(_clust[i]);
			starts.Sort();
			for (int i = 0; i < len; i++)
			{
				if (_cGlyphs == 0) { _charGStart[i] = _charGEnd[i] = 0; continue; }
				int at = starts.IndexOf(_clust[i]);
				if (RTL)
				{
					_charGStart[i] = at == 0 ? 0 : starts[at - 1] + 1;
					_charGEnd[i] = _clust[i] + 1;
				}
				else
				{
					_charGStart[i] = _clust[i];
					_charGEnd[i] = at == starts.Count - 1 ? (int)_cGlyphs : starts[at + 1];
				}
				for (int g = _charGStart[i]; g < _charGEnd[i]; g++) _glyphChar[g] = i;
			}
		}

		int _Advances(int g0, int g1)
		{
			int w = 0;
			for (int g = g0; g < g1; g++) w += _advances[g];
			return w;
		}

		/// <summary>
		/// The part holding characters [c0, c1): the glyphs of their clusters and their pixels.
		/// </summary>
		LinePart _MakePart(int c0, int c1)
		{
			int g0 = int.MaxValue, g1 = 0;
			for (int c = c0; c < c1; c++)
			{
				g0 = Math.Min(g0, _charGStart[c]);
				g1 = Math.Max(g1, _charGEnd[c]);
			}
			if (g0 > g1) g0 = g1;
			int x0 = _Advances(0, g0);
			return new LinePart((uint)g0, (uint)g1, x0, x0 + _Advances(g0, g1), _lineHeight);
		}

		void _AddPart(int c0, int c1)
		{
			_parts.Add(_MakePart(c0, c1));
			_partStart.Add(c0);
			_partEnd.Add(c1);
		}

		/// <summary>
		/// The end of the characters from c0 that fit in width, ending at a character stop; at least
		/// one character stop's worth is taken.
		/// </summary>
		int _FitChars(int c0, int width)
		{
			int c = c0;
			while (c < Len)
			{
				int ce = c + 1;
				while (ce < Len && (_clust[ce] == _clust[c] || !_logAttrs[ce].fCharStop)) ce++;
				if (c > c0 && _MakePart(c0, ce).Width > width) break;
				c = ce;
			}
			return c;
		}

		/// <summary>
		/// Splits the item into parts no wider than width, one per line, breaking at the last soft
		/// break that fits, else at a character stop. An item that fits stays one part.
		/// </summary>
		public void BreakLongLines(int width, int lineHeight, bool gRTL)
		{
			_lineHeight = lineHeight;
			_parts.Clear(); _partStart.Clear(); _partEnd.Clear();
			int c0 = 0;
			do
			{
				int c1 = _FitChars(c0, width);
				if (c1 < Len)
					for (int c = c1; c > c0; c--)
						if (_logAttrs[c].fSoftBreak) { c1 = c; break; }
				_AddPart(c0, c1);
				c0 = c1;
			} while (c0 < Len);
		}
		#endregion

		#region Truncation
		public bool Truncated { get { return _truncated; } }

		public void ClearTrunc()
		{
			_truncated = false;
		}

		/// <summary>
		/// Keeps the first count + 1 parts and cuts the last of them to width (at least one
		/// character stop stays); the ellipsis goes after it.
		/// </summary>
		public void SetTrunc(int count, int width, bool gRTL)
		{
			_truncated = true;
			if (_parts.Count == 0) return;
			if (count < 0) count = 0;
			while (_parts.Count > count + 1)
			{
				_parts.RemoveAt(_parts.Count - 1);
				_partStart.RemoveAt(_partStart.Count - 1);
				_partEnd.RemoveAt(_partEnd.Count - 1);
			}
			int k = _parts.Count - 1;
			if (_parts[k].Width > width)
			{
				int c1 = _FitChars(_partStart[k], width);
				_parts[k] = _MakePart(_partStart[k], c1);
				_partEnd[k] = c1;
			}
		}

		/// <summary>
		/// Where the ellipsis of bmpWidth goes: after the last part, on its left in a right-to-left
		/// paragraph.
		/// </summary>
		public Point TruncPos(int bmpWidth, bool gRTL)
		{
			LinePart p = _parts[_parts.Count - 1];
			return new Point(gRTL ? p.X - bmpWidth : p.X + p.Width, p.Y);
		}
		#endregion

		#region Layout
		public bool Multiline { get { return _parts.Count > 1; } }

		/// <summary>
		/// Width of all parts; more than the line for an item split over lines.
		/// </summary>
		public int TotalWidth
		{
			get
			{
				int w = 0;
				foreach (LinePart p in _parts) w += p.Width;
				return w;
			}
		}

		public int TotalHeight
		{
			get
			{
				int h = 0;
				foreach (LinePart p in _parts) h += p.Height;
				return h;
			}
		}

		/// <summary>
		/// How far the next line starts below this item's first line: one line, or for an item split
		/// over lines the lines above its last part, where the next items go on.
		/// </summary>
		public int NextLineOffset
		{
			get
			{
				if (_parts.Count == 0) return _lineHeight;
				if (!Multiline) return _parts[0].Height;
				return TotalHeight - _parts[_parts.Count - 1].Height;
			}
		}

		/// <summary>
		/// Width the last part of an item split over lines takes on the line the next items share.
		/// </summary>
		public int Carried { get { return Multiline ? _parts[_parts.Count - 1].Width : 0; } }

		public int CarriedHeight { get { return _parts.Count == 0 ? _lineHeight : _parts[_parts.Count - 1].Height; } }

		public int Top { get { return _parts.Count == 0 ? 0 : _parts[0].Y; } }

		public int Bottom
		{
			get
			{
				if (_parts.Count == 0) return 0;
				LinePart p = _parts[_parts.Count - 1];
				return p.Y + p.Height;
			}
		}

		public int Line { get { return _line; } set { _line = value; } }

		/// <summary>
		/// The item ends its line (its last part does).
		/// </summary>
		public bool EOL { get { return _eol; } set { _eol = value; } }

		/// <summary>
		/// Places the first part at (xStart, y) and each further part on the next line at the
		/// paragraph's leading edge.
		/// </summary>
		public void SetXY(int xStart, int y, int lineHeight, bool RTL, Rectangle bounds)
		{
			for (int k = 0; k < _parts.Count; k++)
			{
				LinePart p = _parts[k];
				p.X = k == 0 ? xStart : (RTL ? bounds.Right - p.Width : bounds.Left);
				p.Y = y;
				y += p.Height;
				_parts[k] = p;
			}
			_lineStart = _parts.Count > 0 && (RTL ? xStart + _parts[0].Width >= bounds.Right : xStart <= bounds.Left);
		}
		#endregion

		#region Caret positions and hit testing
		/// <summary>
		/// The part holding charIX; a character past the parts (cut by truncation) gives the last.
		/// </summary>
		int _PartOf(int charIX)
		{
			for (int k = _parts.Count - 1; k > 0; k--)
				if (charIX >= _partStart[k]) return k;
			return 0;
		}

		/// <summary>
		/// Run-relative x of the leading or trailing edge of a character, measured from the left end
		/// of the run.
		/// </summary>
		int _CPtoX(int charIX, bool trailing)
		{
			int x;
			if (_cGlyphs > 0 && _HR(UniScribe.ScriptCPtoX(charIX, trailing ? 1 : 0, Len, _cGlyphs, _clust, _sva, _advances, ref _sa, out x)) == 0)
				return x;
			x = _Advances(0, _charGStart[charIX]);
			return (RTL != trailing) ? x + _Advances(_charGStart[charIX], _charGEnd[charIX]) : x;
		}

		Point _EdgeInPart(int k, int charIX, bool trailing)
		{
			LinePart p = _parts[k];
			if (_partStart[k] == _partEnd[k]) return new Point(p.X, p.Y);
			return new Point(p.X + _CPtoX(charIX, trailing) - p._xstart, p.Y);
		}

		/// <summary>
		/// The caret after the part's last character.
		/// </summary>
		Point _EndOfPart(int k)
		{
			return _EdgeInPart(k, Math.Max(_partStart[k], _partEnd[k] - 1), true);
		}

		/// <summary>
		/// Caret place of the text offset. lineEnd asks for an offset that starts a line to be shown
		/// at the end of the line before; it stays set only for such an offset (at the item's start
		/// when the item starts its line, the caller takes the previous item's end).
		/// </summary>
		public void CPToXY(int offset, bool gRTL, ref bool lineEnd, out int x, out int y)
		{
			x = y = 0;
			if (_parts.Count == 0) { lineEnd = false; return; }
			int ci = offset - _pos;
			int k = _PartOf(ci);
			Point pt;
			if (ci >= _partEnd[k]) pt = _EndOfPart(k);
			else if (lineEnd && k > 0 && ci == _partStart[k]) pt = _EndOfPart(k - 1);
			else
			{
				if (!(ci == 0 && _lineStart)) lineEnd = false;
				pt = _EdgeInPart(k, ci, false);
			}
			x = pt.X; y = pt.Y;
		}

		/// <summary>
		/// The caret place after the item's last character.
		/// </summary>
		public Point LastCaretPos(bool RTL)
		{
			if (_parts.Count == 0) return new Point();
			return _EndOfPart(_parts.Count - 1);
		}

		/// <summary>
		/// The text offset at the point, with the caret place it snaps to, or -1 when the point is not
		/// on this item. A part that ends its line also takes the points after it, one that starts its
		/// line those before it; lineEnd is set when the offset starts the next line.
		/// </summary>
		public int SnapXYToCP(bool RTL, int x, int y, out int snappedX, out int snappedY, out bool lineEnd)
		{
			snappedX = snappedY = 0;
			lineEnd = false;
			for (int k = 0; k < _parts.Count; k++)
			{
				LinePart p = _parts[k];
				if (y < p.Y || y >= p.Y + p.Height) continue;
				bool endsLine = k < _parts.Count - 1 || _eol;
				bool startsLine = k > 0 || _lineStart;
				bool inside = x >= p.X && x < p.X + p.Width;
				bool after = RTL ? x < p.X : x >= p.X + p.Width;
				bool before = RTL ? x >= p.X + p.Width : x < p.X;
				if (!inside && !(after && endsLine) && !(before && startsLine)) continue;

				int ci = _partStart[k];
				if (p.Width > 0)
				{
					int runX = Math.Min(Math.Max(p._xstart + x - p.X, p._xstart), p._xend - 1);
					int cp, trailing;
					if (_HR(UniScribe.ScriptXtoCP(runX, Len, _cGlyphs, _clust, _sva, _advances, ref _sa, out cp, out trailing)) != 0)
					{
						cp = _glyphChar[_GlyphAt(runX)];
						trailing = 0;
					}
					ci = Math.Min(Math.Max(cp + trailing, _partStart[k]), _partEnd[k]);
				}
				lineEnd = ci == _partEnd[k] && endsLine;
				Point pt = ci == _partEnd[k] ? _EndOfPart(k) : _EdgeInPart(k, ci, false);
				snappedX = pt.X; snappedY = pt.Y;
				return _pos + ci;
			}
			return -1;
		}

		int _GlyphAt(int runX)
		{
			int g = 0, x = 0;
			while (g < _cGlyphs - 1 && x + _advances[g] <= runX) x += _advances[g++];
			return g;
		}

		/// <summary>
		/// Start of the line holding charIX within this item; with end, a part start shown at the end
		/// of the line before counts on that line.
		/// </summary>
		public int HomePos(int charIX, bool end)
		{
			if (_parts.Count == 0) return _pos;
			int ci = Math.Min(Math.Max(charIX, 0), Len - 1);
			int k = _PartOf(ci);
			if (end && k > 0 && ci == _partStart[k]) k--;
			return _pos + _partStart[k];
		}

		/// <summary>
		/// End of the line holding charIX within this item: the start of the part after it, or the
		/// item's end; with beg, a part start shown at the end of the line before counts on that
		/// line.
		/// </summary>
		public int EndPos(int charIX, bool beg)
		{
			if (_parts.Count == 0) return _pos + Len;
			int ci = Math.Min(Math.Max(charIX, 0), Len - 1);
			int k = _PartOf(ci);
			if (beg && k > 0 && ci == _partStart[k]) k--;
			return _pos + (k == _parts.Count - 1 ? Len : _partEnd[k]);
		}
		#endregion

		#region Painting
		/// <summary>
		/// The selection as absolute offsets [s1, s2), s1 not above s2.
		/// </summary>
		public void SetSel(int s1, int s2)
		{
			_selStart = s1 - _pos;
			_selEnd = s2 - _pos;
		}

		bool _Selected(int charIX)
		{
			return charIX >= _selStart && charIX < _selEnd;
		}

		Rectangle _CharRect(LinePart p, int charIX)
		{
			int x = p.X + _Advances(0, _charGStart[charIX]) - p._xstart;
			return new Rectangle(x, p.Y, _Advances(_charGStart[charIX], _charGEnd[charIX]), p.Height);
		}

		/// <summary>
		/// Fills (or frames) r with a brush of the colour, kept in brushes for the caller to delete.
		/// </summary>
		static void _PaintRect(IntPtr hdc, Dictionary<Color, IntPtr> brushes, Color color, Rectangle r, bool frame)
		{
			if (!brushes.ContainsKey(color)) brushes[color] = Gdi32.CreateSolidBrush(ColorTranslator.ToWin32(color));
			RECT rc = new RECT(r);
			if (frame) Gdi32.FrameRect(hdc, ref rc, brushes[color]);
			else Gdi32.FillRect(hdc, ref rc, brushes[color]);
		}

		/// <summary>
		/// Fills the selected characters with the selection colour and the highlighted ones with
		/// their first layer's colour; the selected rectangles are added to selEmbedRect. The
		/// painter's debug options mark the parts and characters.
		/// </summary>
		public void PaintItemBackground(IntPtr hdc, bool gRTL, EditBoxOptions options, ref Rectangle selEmbedRect)
		{
			Dictionary<Color, IntPtr> brushes = new Dictionary<Color, IntPtr>();
			for (int k = 0; k < _parts.Count; k++)
			{
				LinePart p = _parts[k];
				for (int c = _partStart[k]; c < _partEnd[k]; c++)
				{
					bool sel = _Selected(c);
					if (!sel && _attrs[c].highlight == 0) continue;
					int layer = 0;
					while (!sel && !_attrs[c].Bit(Uniscribe.Attr.Bits.Highlight1 + layer)) layer++;
					Color color = options.GetColor(sel ? EditBoxColors.SelBackground : EditBoxColors.Highlight1 + layer);
					Rectangle r = _CharRect(p, c);
					_PaintRect(hdc, brushes, color, r, false);
					if (sel) selEmbedRect = selEmbedRect.IsEmpty ? r : Rectangle.Union(selEmbedRect, r);
				}
				Rectangle pr = new Rectangle(p.X, p.Y, p.Width, p.Height);
				if (options.ShowItemRectangles) _PaintRect(hdc, brushes, options.GetColor(EditBoxColors.Text), pr, true);
				if (options.ShowRTLItems && RTL) _PaintRect(hdc, brushes, options.GetColor(EditBoxColors.Highlight2), Rectangle.Inflate(pr, -1, -1), true);
				// One small square for each bidi level above zero, and one more.
				for (int l = 0; options.ShowBIDILevels && l <= BIDI; l++)
					_PaintRect(hdc, brushes, options.GetColor(EditBoxColors.Highlight4), new Rectangle(p.X + 1 + 3 * l, p.Y + 1, 2, 2), false);
				for (int c = _partStart[k]; c < _partEnd[k]; c++)
				{
					Rectangle r = _CharRect(p, c);
					// Marks at a character stand at its leading edge.
					int x = RTL ? r.Right - 1 : r.Left;
					if (options.ShowUnicodeWS && Whitespace(c) && _text[c] != ' ')
						_PaintRect(hdc, brushes, options.GetColor(EditBoxColors.Highlight1), r, true);
					if (options.ShowWordBreaks && _logAttrs[c].fSoftBreak)
						_PaintRect(hdc, brushes, options.GetColor(EditBoxColors.Highlight3), new Rectangle(x, r.Y, 1, r.Height), false);
					if (options.ShowOriginalItemStarts && _attrs[c].itemStart)
						_PaintRect(hdc, brushes, options.GetColor(EditBoxColors.ITagBorder), new Rectangle(x, r.Y, 2, r.Height / 2), false);
					if (options.ShowCharStops && CharStop(c))
						_PaintRect(hdc, brushes, options.GetColor(EditBoxColors.Text), new Rectangle(x, r.Bottom - 2, 1, 2), false);
					if (options.ShowWordStops && WordStop(c))
						_PaintRect(hdc, brushes, options.GetColor(EditBoxColors.SegPartText), new Rectangle(x, r.Bottom - 4, 1, 4), false);
					if (options.ShowCJKBreak && _attrs[c].fCJKBreak)
						_PaintRect(hdc, brushes, options.GetColor(EditBoxColors.SpecialITagBorder), new Rectangle(x, r.Y, 1, 3), false);
				}
			}
			foreach (IntPtr brush in brushes.Values) Gdi32.DeleteObject(brush);
		}

		/// <summary>
		/// Draws the glyphs (uscFont is selected into hdc), selected ones in the selected text
		/// colour, or the tag's image; misspelt characters get a curly underline.
		/// </summary>
		public unsafe void PaintItemForeground(IntPtr hdc, bool gRTL, EditBoxOptions options, UniscribeFont uscFont)
		{
			if (IsTag)
			{
				if (_tag.Image == null || _parts.Count == 0) return;
				using (Graphics g = Graphics.FromHdc(hdc))
					g.DrawImage(_tag.Image, _parts[0].X, _parts[0].Y + (_parts[0].Height - _tag.Image.Height) / 2);
				return;
			}
			if (_cGlyphs == 0) return;
			fixed (ushort* glyphs = _glyphs)
			fixed (int* advances = _advances)
			fixed (GOffset* goffsets = _goffsets)
			{
				foreach (LinePart p in _parts)
				{
					int x = p.X;
					int g0 = (int)p._gstart;
					while (g0 < (int)p._gend)
					{
						bool sel = _Selected(_glyphChar[g0]);
						int g1 = g0 + 1;
						while (g1 < (int)p._gend && _Selected(_glyphChar[g1]) == sel) g1++;
						Gdi32.SetTextColor(hdc, ColorTranslator.ToWin32(options.GetColor(sel ? EditBoxColors.SelText : EditBoxColors.Text)));
						UniScribe.ScriptTextOut(hdc, ref uscFont.cache, x, p.Y, 0, IntPtr.Zero, ref _sa, IntPtr.Zero, 0,
							glyphs + g0, (uint)(g1 - g0), advances + g0, IntPtr.Zero, goffsets + g0);
						x += _Advances(g0, g1);
						g0 = g1;
					}
				}
			}
			_PaintCurly(hdc);
		}

		/// <summary>
		/// A red zigzag under each run of glyphs whose characters are marked misspelt.
		/// </summary>
		void _PaintCurly(IntPtr hdc)
		{
			Graphics g = null;
			try
			{
				foreach (LinePart p in _parts)
				{
					int x = p.X, start = -1;
					for (int gi = (int)p._gstart; gi <= (int)p._gend; gi++)
					{
						bool curly = gi < (int)p._gend && _attrs[_glyphChar[gi]].curly;
						if (curly && start < 0) start = x;
						if (!curly && start >= 0)
						{
							if (g == null) g = Graphics.FromHdc(hdc);
							int baseY = p.Y + p.Height - 2;
							List<Point> pts = new List<Point>();
							for (int px = start, up = 0; px <= x; px += 2, up ^= 1) pts.Add(new Point(px, baseY - up * 2));
							if (pts.Count > 1) g.DrawLines(Pens.Red, pts.ToArray());
							start = -1;
						}
						if (gi < (int)p._gend) x += _advances[gi];
					}
				}
			}
			finally
			{
				if (g != null) g.Dispose();
			}
		}
		#endregion
	}
}
