/*
 * Holds one paragraph of editable text as a list of runs (Item) produced by Uniscribe itemization,
 * and provides caret movement, selection, layout, painting, editing with undo and redo, and
 * spell-check queuing over that list. The constructor and Reload itemize text through
 * _UniscribeAnalyze, which splits it into Items at script, direction, font, whitespace and tag
 * boundaries. Render must run before painting or hit-testing, because it builds the
 * visual-to-logical map those paths read. Replace re-itemizes an edited region together with
 * enough neighbouring text to settle its direction, then swaps items in through _ReplaceItems and
 * reports an EditItem for undo. Items that change are queued for spelling, and their state moves
 * through three dictionaries keyed by item ID.
 */
namespace Uniscribe {
    using Bridarix.EditBox;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Text;
    using System.Text.RegularExpressions;
    internal class UniscribeData : IDisposable {
        /// <summary>
        /// Optional callbacks. Every raise site checks for null first, and the spelling methods
        /// return at once when AnalyzeSpelling is not set.
        /// </summary>
        public PosFormatChanged RaisePosFormatChanged;
        public UndoRedoNotifier RaiseUndoRedoChanged;
        public SelectionChanged RaiseSelectionChanged;
        public AnalyzeSpellingDelegate AnalyzeSpelling;
        public SpellingCompleteDelegate RaiseSpellingComplete;

        private bool _disposed;
        /// <summary>
        /// True when the paragraph base level passed to the constructor is odd. It chooses right or
        /// left alignment, the caret fallback position and the embedding level given to new items.
        /// </summary>
        private bool _gRTL;
        /// <summary>
        /// _sc and _ss are passed by reference to every ScriptItemize call, so the settings made in
        /// the constructor apply to each later analysis.
        /// </summary>
        private ScriptControl _sc;
        private ScriptState _ss;
        /// <summary>
        /// Analysis obtained by itemizing a single space. Items that end on a tab or carriage
        /// return use it instead of their own run's analysis.
        /// </summary>
        private ScriptAnalysis _ctrlSA;
        private EditBoxOptions _options;
        private UniscribeFont[] _uscFontList;
        /// <summary>
        /// Spelling queues keyed by Item._ID. An item goes from _toBeAnalyzed either to
        /// _waitForCaret (the caret touches it) or to _waitForResult (it was sent out). It leaves
        /// _waitForResult when a result arrives or when the item is replaced.
        /// </summary>
        private Dictionary<int, Item> _toBeAnalyzed = new Dictionary<int, Item>();
        private Dictionary<int, Item> _waitForCaret = new Dictionary<int, Item>();
        private Dictionary<int, Item> _waitForResult = new Dictionary<int, Item>();
        /// <summary>
        /// _sBase is the anchored end of the selection and _sInsertion is the moving end where the
        /// caret sits. They are equal when nothing is selected, and either one may be the larger.
        /// </summary>
        private int _sBase;
        private int _sInsertion;
        /// <summary>
        /// Layout rectangle from the last Render. Hit-testing clamps to it, and the caret uses its
        /// corner when the text is empty.
        /// </summary>
        private Rectangle _bounds = new Rectangle();
        /// <summary>
        /// Selection rectangle of an embedded item, reset and refilled by the items on every
        /// background paint.
        /// </summary>
        private Rectangle _selEmbedRect = new Rectangle();
        private int _lineHeight;
        /// <summary>
        /// Number of visual items laid out before truncation stopped. Both paint loops stop at this
        /// index.
        /// </summary>
        private int _firstItemNotToShow;
        /// <summary>
        /// Ellipsis bitmap. When it is non-null, Render truncates the last fitting line to leave
        /// room for it.
        /// </summary>
        private Bitmap _bmpTrunc;

        /// <summary>
        /// Items in logical (text) order. Positions are contiguous: each item's Pos equals the
        /// previous item's Pos plus its Len, and tags occupy one placeholder character each.
        /// </summary>
        private List<Item> _itemList;
        /// <summary>
        /// Built by Render. Entry i is the logical index of the i-th item in display order, and it
        /// is only complete after Render has placed every item.
        /// </summary>
        private List<int> _visualToLogicalList;

        /// <summary>
        /// attrs holds one entry per character of content and is written to during analysis. The
        /// order matters: the font list and line height first, then _ss and _sc, then the control
        /// analysis, which itemizes with them, and finally the analysis and a collapsed caret at 0.
        /// </summary>
        public UniscribeData(string content, Attr[] attrs, InlineObject[] tags, UniscribeFont[] fontlist,
            byte BIDI, EditBoxOptions options) {
            _options = options;
            _uscFontList = fontlist;
            _lineHeight = fontlist[0].LineHeight();
            _itemList = new List<Item>();
            _visualToLogicalList = new List<int>();

            // For example, BIDI 1 gives an RTL paragraph, while 0 or 2 give LTR.
            _gRTL = (BIDI % 2) == 1;
            _ss.bits = 0;
            _ss.uBIDILevel = BIDI;
            _ss.fArabicNumContext = _gRTL;
            _ss.fDisplayZWG = true;
            _sc.bits = 0;
            _InitCtrlAnalysis();

            _UniscribeAnalyze(content, attrs, tags);
            SetSelection(0, 0);
        }

        /// <summary>
        /// The finalizer only marks the object disposed. Fonts, items and the ellipsis bitmap are
        /// released only through Dispose().
        /// </summary>
        ~UniscribeData() => this.dispose(false);
        public void Dispose() {
            this.dispose(true);
        }
        protected virtual void dispose(bool disposing) {
            if (!this._disposed) {
                if (disposing) {
                    // Passing false just disposes any existing ellipsis bitmap.
                    CreateTruncBmp(false);
                    // The font array is released here, and Replace hands that same array to
                    // temporary instances, which are therefore never disposed.
                    foreach (UniscribeFont usc in _uscFontList) usc.Dispose();
                    foreach (Item item in _itemList) item.Dispose();
                    GC.SuppressFinalize(this);
                }
                this._disposed = true;
            }
        }

        public void NotifyAboutFormat() {
            if(this.RaisePosFormatChanged != null) {
                this.RaisePosFormatChanged();
            }
        }

        public void NotifyAboutSelectionChanged() {
            if(this.RaiseSelectionChanged != null) {
                this.RaiseSelectionChanged();
            }
        }

        /// <summary>
        /// Flattens the current items back into one string, with per-character attributes and their
        /// tag objects. It then disposes the items and re-itemizes everything with the new fonts.
        /// The selection is reset to a caret at 0.
        /// </summary>
        public void Reload(UniscribeFont[] fontlist) {
            foreach (UniscribeFont usc in _uscFontList) usc.Dispose();
            _uscFontList = fontlist;

            _lineHeight = fontlist[0].LineHeight();

            List<InlineObject> tags = new List<InlineObject>();
            List<Attr> attrs = new List<Attr>();
            StringBuilder str = new StringBuilder();
            
            foreach (Item item in _itemList) {
                // A tag item contributes its InlineObject here, and its placeholder character
                // through item.Text just below.
                if (item.IsTag) tags.Add(item.ItemTag);
                str.Append(item.Text);
                attrs.AddRange(item.AttrList());
            }

            foreach (Item item in _itemList) item.Dispose();
            _itemList.Clear();
            _UniscribeAnalyze(str.ToString(), attrs.ToArray(), tags.ToArray());
            SetSelection(0, 0);
        }

        #region "General properties"
        public int LineHeight { get { return _lineHeight; } }
        public bool RTL { get { return _gRTL; } }
        public bool LTR { get { return !_gRTL; } }
        public bool Empty { get { return (_itemList.Count == 0); } }
        /// <summary>
        /// Length of the text including one placeholder per tag, taken as the end of the last
        /// logical item; 0 when there are no items.
        /// </summary>
        public int ContentSize {
            get {
                if (_itemList.Count == 0) return 0;
                Item item = this._LogicalItem(this._itemList.Count - 1);
                return item.Pos + item.Len;
            }
        }
        
        public int InsPos() { return _sInsertion; }
        public int SelBase() { return _sBase; }
        public bool Selected() { return (_sBase != _sInsertion); }
        #endregion
        #region "Selection (Caret) handling"
        /// <summary>
        /// Clamps both ends into 0..ContentSize, pushes the range to the items for highlighting and
        /// refreshes _options.FontIndex. Returns true only when the selection changed and the old
        /// or the new range was non-empty.
        /// </summary>
        public bool SetSelection(int s1, int s2) {
            bool selChanged;
            bool fmtChanged;

            if (s1 < 0) s1 = 0;
            if (s1 > ContentSize) s1 = ContentSize;
            if (s2 < 0) s2 = 0;
            if (s2 > ContentSize) s2 = ContentSize;
            selChanged = ((_sBase != s1) || (_sInsertion != s2));
            // Example: moving a collapsed caret from 3 to 4 sets selChanged but not fmtChanged,
            // while going from 3..5 to 4..4 sets both.
            fmtChanged = selChanged && (_sBase != _sInsertion || s1 != s2);
            _sBase = s1;
            _sInsertion = s2;
            _UniscribeApplySelection();
            _SetSelectionFormatStatus();
            if(selChanged) {
                this.NotifyAboutFormat();
                // Moving the caret can release items held in _waitForCaret for spell checking.
                this.CheckCaretInterference(_sInsertion);
            }
            if(fmtChanged) {
                this.NotifyAboutSelectionChanged();
            }

            return fmtChanged;
        }

        internal Rectangle SelectionRectangle() {
            return _selEmbedRect;
        }

        /// <summary>
        /// Converts a position that counts tag placeholders into one that does not, and reports how
        /// many tags lie before it. Example with items "ab"(Pos 0), tag(Pos 2) and "cd"(Pos 3): pos
        /// 4 counts one tag and then stops in "cd", so it returns 3 with tagNumToPos 1.
        /// </summary>
        internal int SegmentPos(int pos, out int tagNumToPos) {
            tagNumToPos = 0;
            if (this.Empty) return 0;

            int tagCount = 0;

            for (int i = 0; i < _itemList.Count; ++i) {
                Item item = _LogicalItem(i);
                if (item.IsTag && item.Pos < pos) tagCount++;
                if (item.Pos + item.Len > pos) {
                    tagNumToPos = tagCount;
                    return (pos - tagCount);
                }
            }
            tagNumToPos = tagCount;
            return pos - tagCount;
        }
        /// <summary>
        /// Returns up to len characters just before the caret. Example: with InsPos 5 and len 3,
        /// the characters at positions 2, 3 and 4 are returned, fewer if the text starts later.
        /// </summary>
        public string Tail(int len) {
            var s = new StringBuilder("");
            for (int i = 0; i < _itemList.Count; i++) {
                Item item = _LogicalItem(i);
                if (item.Pos + item.Len >= InsPos() - len) {
                    if (item.Pos > InsPos()) break;
                    for (int j = 0; j < item.Len; j++) if (item.Pos + j >= InsPos() - len && item.Pos + j < InsPos()) s.Append(item.Text[j]);
                }
            }
            return s.ToString();
        }

        /// <summary>
        /// Text of the half-open range [s,e) with the bounds swapped if reversed. Each tag
        /// placeholder is replaced by the tag's URDisplayText.
        /// </summary>
        internal string URDisplaySubString(int s, int e) {
            if (this.Empty) return ("");
            if (s == e) return ("");

            if (e < s) { int temp = e; e = s; s = temp; }

            var str = new StringBuilder();
            for (int i = 0; i < _itemList.Count; i++) {
                Item item = _LogicalItem(i);
                if (item.Pos + item.Len >= s) {
                    if (item.Pos > e) break;
                    for (int j = 0; j < item.Len; j++) {
                        if (item.Pos + j >= s && item.Pos + j < e) {
                            char ch = item.Text[j];
                            if (item.IsTag) {
                                EbTag tag = item.ItemTag as EbTag;
                                str.Append(tag.URDisplayText);
                            } else {
                                str.Append(ch);
                            }
                        }
                    }
                }
            }
            return str.ToString();
        }

        /// <summary>
        /// Copies the half-open range [s,e): its characters including placeholders, one Attr per
        /// character, and cloned tags whose Pos is rebased to s. Example: a tag at 12 copied with s
        /// = 10 gets Pos 2.
        /// </summary>
        internal void GetContentFromTo(int s, int e, out StringBuilder str, out List<Attr> attrs, out List<InlineObject> tags) {
            str = new StringBuilder();
            attrs = new List<Attr>();
            tags = new List<InlineObject>();
            if (this.Empty) return;
            if (s == e) return;

            if (e < s) { int temp = e; e = s; s = temp; }

            for (int i = 0; i < _itemList.Count; i++) {
                Item item = _LogicalItem(i);
                if (item.Pos + item.Len >= s) {
                    if (item.Pos > e) return;
                    for (int j = 0; j < item.Len; j++) {
                        if (item.Pos + j >= s && item.Pos + j < e) {
                            char ch = item.Text[j];
                            if (item.IsTag) {
                                InlineObject tag = (InlineObject)item.ItemTag.Clone();
                                tag.Pos = item.ItemTag.Pos - s;
                                tags.Add(tag);
                            }
                            str.Append(ch);
                            attrs.Add(item.Attr(j));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Keeps the anchor and moves only the insertion end, which extends or shrinks the
        /// selection.
        /// </summary>
        public bool MoveSelection(int pos) {
            return SetSelection(_sBase, pos);
        }
        public bool SetCaret(int pos) {
            return SetSelection(pos, pos);
        }
        #region "Text editing"
        private string _InitAttrsAndTags(string content, ref Attr[] attrs, InlineObject[] tags) {
            var str = new StringBuilder(content);
            Attr defAttr = Attr.Default();
            List<Attr> lattrs = attrs != null ? new List<Attr>(attrs) : new List<Attr>();

            // Insert attrs and Tags
            for (int i = 0; i < tags.Length; i++) {
                if (tags[i].Pos >= 0 && tags[i].Pos <= str.Length) {
                    str.Insert(tags[i].Pos, '\ufffc');
                    if (lattrs.Count != 0) lattrs.Insert(tags[i].Pos, defAttr);
                    for (int j = 0; j < tags.Length; j++) {
                        if (j != i && tags[j].Pos >= tags[i].Pos) tags[j].Pos++;
                    }
                }
            }
            attrs = lattrs.Count != 0 ? lattrs.ToArray() : Attr.DefaultFormatting(str.Length);
            return str.ToString();
        }

        /// <summary>
        /// Linear search over logical items. When ix is not inside any item (for example ix ==
        /// ContentSize), itemIX ends as _itemList.Count with charIX 0, and callers test for that.
        /// </summary>
        private void _FindItemAndChar(int ix, out int itemIX, out int charIX) {
            itemIX = 0;
            while (itemIX < _itemList.Count) {
                Item item = _LogicalItem(itemIX);
                if (ix >= item.Pos && ix - item.Pos < item.Len) { charIX = ix - item.Pos; return; }
                itemIX++;
            }
            charIX = 0;
        }

        // Cursor movement, word splitting etc.
        public int PrevChar(int pos) {
            int itemIX, charIX;

            _FindItemAndChar(pos, out itemIX, out charIX);
            do {
                charIX--;
                if (charIX < 0) {
                    itemIX--;
                    if (itemIX < 0) return 0;
                    charIX = _LogicalItem(itemIX).Len - 1;
                }
            } while (charIX > 0 && !_LogicalItem(itemIX).CharStop(charIX));
            return _LogicalItem(itemIX).Pos + charIX;
        }
        /// <summary>
        /// Steps back until a WordStop. It also stops at the start of an item whose first character
        /// is not whitespace, unless the item and the previous one are both tags, so adjacent tags
        /// are skipped as one word.
        /// </summary>
        public int PrevWord(int pos) {
            int itemIX, charIX;

            _FindItemAndChar(pos, out itemIX, out charIX);
            do {
                charIX--;
                if (charIX < 0) {
                    itemIX--;
                    if (itemIX < 0) return 0;
                    charIX = _LogicalItem(itemIX).Len - 1;
                }
                if ((charIX == 0) && !_LogicalItem(itemIX).Whitespace(charIX) && ((itemIX <= 0) || !(_LogicalItem(itemIX - 1).IsTag && _LogicalItem(itemIX).IsTag))) break;
            } while (!_LogicalItem(itemIX).WordStop(charIX));
            return _LogicalItem(itemIX).Pos + charIX;
        }
        /// <summary>
        /// Returns ContentSize when pos is at or past the end.
        /// </summary>
        public int NextChar(int pos) {
            int itemIX, charIX;

            _FindItemAndChar(pos, out itemIX, out charIX);
            if (itemIX == _itemList.Count) return ContentSize;
            do {
                charIX++;
                if (charIX >= _LogicalItem(itemIX).Len) { itemIX++; charIX = 0; }
            } while (charIX != 0 && !_LogicalItem(itemIX).CharStop(charIX));
            if (itemIX == _itemList.Count) return ContentSize;
            return _LogicalItem(itemIX).Pos + charIX;
        }
        /// <summary>
        /// Mirrors PrevWord going forward. Reaching the end of the list breaks out at once, and the
        /// result is then ContentSize.
        /// </summary>
        public int NextWord(int pos) {
            int itemIX, charIX;

            _FindItemAndChar(pos, out itemIX, out charIX);
            if (itemIX == _itemList.Count) return ContentSize;
            do {
                charIX++;
                if (charIX >= _LogicalItem(itemIX).Len) { itemIX++; charIX = 0; }
                // When itemIX reaches Count, the first two subconditions hold and the tag test is
                // skipped, so the loop breaks without reading a nonexistent item.
                if ((charIX == 0) && (itemIX >= _itemList.Count || !_LogicalItem(itemIX).Whitespace(charIX)) && !(((itemIX < _itemList.Count) && (itemIX > 0)) && (_LogicalItem(itemIX - 1).IsTag && _LogicalItem(itemIX).IsTag))) break;
            } while (!_LogicalItem(itemIX).WordStop(charIX));
            if (itemIX == _itemList.Count) return ContentSize;
            return _LogicalItem(itemIX).Pos + charIX;
        }

        /// <summary>
        /// Finds the first position of the visual line containing pos. Items on the same line share
        /// Top, and items sharing Bottom belong to the same wrapped block. On input lineEnd means
        /// the caret is shown at the end of the previous line; on output it is always false.
        /// </summary>
        public int HomePos(int pos, ref bool lineEnd) {
            int itemIX, charIX;
            bool end = lineEnd;
            lineEnd = false;

            _FindItemAndChar(pos, out itemIX, out charIX);
            // At the start of an item, the caret may really belong to the line above. This happens
            // at the very end of the text, or when lineEnd was set and the item begins a new line.
            if (charIX == 0) {
                if (itemIX == 0) { // is it beginning of the text
                    return _itemList.Count == 0 ? 0 : _LogicalItem(0).Pos;
                }
                if (itemIX == _itemList.Count) { // is it at the end of nonempty text
                    itemIX--;
                    charIX = _LogicalItem(itemIX).Len - 1;
                } else if (_LogicalItem(itemIX).Top != _LogicalItem(itemIX - 1).Top) {
                    if (_LogicalItem(itemIX).Bottom == _LogicalItem(itemIX - 1).Bottom) {
                        return _LogicalItem(itemIX - 1).HomePos(_LogicalItem(itemIX - 1).Len - 1, end);
                    } else if (!end) {
                        return _LogicalItem(itemIX).Pos;
                    } else {
                        itemIX--;
                        charIX = _LogicalItem(itemIX).Len - 1;
                    }
                }
            }
            while (itemIX > 0 && _LogicalItem(itemIX).Top == _LogicalItem(itemIX - 1).Top) itemIX--;
            return (itemIX > 0 && _LogicalItem(itemIX).Bottom == _LogicalItem(itemIX - 1).Bottom) ?
            _LogicalItem(itemIX - 1).HomePos(_LogicalItem(itemIX - 1).Len - 1, end) :
            _LogicalItem(itemIX).HomePos(charIX, end);
        }
        /// <summary>
        /// Finds the last position of the visual line containing pos and always reports lineEnd
        /// true. On input lineEnd means the caret is displayed at the end of the previous line.
        /// </summary>
        public int EndPos(int pos, ref bool lineEnd) {
            int itemIX, charIX;
            bool beg = lineEnd;
            lineEnd = true;

            _FindItemAndChar(pos, out itemIX, out charIX);
            if (itemIX == _itemList.Count) return ContentSize;
            // A multi-line item whose current line ends exactly at the item's end, followed by an
            // item with the same Bottom, continues the search on that next item.
            if (_LogicalItem(itemIX).Multiline && _LogicalItem(itemIX).EndPos(charIX, beg) == _LogicalItem(itemIX).Pos + _LogicalItem(itemIX).Len
                && itemIX < _itemList.Count - 1 && _LogicalItem(itemIX).Bottom == _LogicalItem(itemIX + 1).Bottom) {
                //jump to the beginning of the next item
                itemIX++;
                charIX = 0;
            } else if (beg && charIX == 0 && itemIX > 0 && _LogicalItem(itemIX).Top != _LogicalItem(itemIX - 1).Top) {
                itemIX--;
                charIX = _LogicalItem(itemIX).Len - 1;
                return _LogicalItem(itemIX).EndPos(charIX, beg);
            }
            while (itemIX < _itemList.Count - 1 && _LogicalItem(itemIX + 1).Top == _LogicalItem(itemIX).Top)
                itemIX++;
            return _LogicalItem(itemIX).EndPos(charIX, beg);
        }
        /// <summary>
        /// One flag per character in [s,e): true where Uniscribe or the analysis marked a word
        /// stop, or where a non-whitespace item begins.
        /// </summary>
        public bool[] WordStops(int s, int e) {
            List<bool> wStops = new List<bool>();
            for (int i = 0; i < _itemList.Count; i++) {
                Item item = _LogicalItem(i);
                for (int j = 0; j < item.Len; j++) {
                    if (s <= item.Pos + j && item.Pos + j < e) wStops.Add(item.WordStop(j) || (j == 0 && !item.Whitespace(j)));
                }
            }
            return wStops.ToArray();
        }
        #endregion
        #region "Editing tags and setting attributes"
        /// <summary>
        /// Flat per-character list of one attribute bit across all items in logical order, with tag
        /// placeholders included.
        /// </summary>
        public bool[] AttrStatus(Attr.Bits bit) {
            List<bool> statList = new List<bool>();
            for (int i = 0; i < _itemList.Count; i++) {
                Item item = _LogicalItem(i);
                for (int j = 0; j < item.Len; j++) {
                    statList.Add(item.Attr(j).Bit(bit));
                }
            }
            return statList.ToArray();
        }
         
        /// <summary>
        /// Assigns value[k] to the k-th character in logical order. Characters beyond the array, or
        /// all of them when value is null, get the bit cleared. Returns whether any Attr changed.
        /// </summary>
        public bool AttrStatus(Attr.Bits bit, bool[] value) {
            bool modified = false;
            int iv = 0;
            for (int i = 0; i < _itemList.Count; i++) {
                Item item = _LogicalItem(i);
                for (int j = 0; j < item.Len; j++) {
                    Attr old = item.AttrList()[j];
                    if (value == null || iv >= value.Length)
                        item.AttrList()[j].Bit(bit, false);
                    else item.AttrList()[j].Bit(bit, value[iv++]);
                    modified |= (item.AttrList()[j] != old);
                }
            }
            return modified;
        }
        /// <summary>
        /// Sets or clears the per-character curly flag over [s,e), with the bounds swapped if
        /// reversed.
        /// </summary>
        public void SetRangeCurly(int s, int e, bool curly) {
            if (e < s) { int temp = e; e = s; s = temp; }
            for (int i = 0; i < _itemList.Count; i++) {
                Item item = _LogicalItem(i);
                if (item.Pos + item.Len >= s) {
                    if (item.Pos > e) return;
                    for (int j = 0; j < item.Len; j++)
                        if (item.Pos + j >= s && item.Pos + j < e) item.AttrList()[j].curly = curly;
                }
            }
        }
        /// <summary>
        /// With a collapsed range, returns the font of the character before the caret, or of the
        /// first character at position 0. Otherwise it ANDs the font values of every character in
        /// [s,e), starting from all ones. Example: fonts 1 and 3 give 1, and a uniform range gives
        /// its single font.
        /// </summary>
        public uint GetRangeCommonFontIndex(int start, int end) {
            if (this.Empty) return 0;

            int s = start, e = end, t;
            if (e < s) { t = e; e = s; s = t; }
            if (s == e) {
                int itemIX, charIX;
                this._FindItemAndChar(s, out itemIX, out charIX);
                charIX--;
                if (charIX < 0) {
                    itemIX--;
                    if (itemIX >= 0) charIX = this._LogicalItem(itemIX).Len - 1;
                    else { itemIX = 0; charIX = 0; }
                }
                Attr a = _LogicalItem(itemIX).Attr(charIX);
                return a.font;
            } else {
                uint font = UInt32.MaxValue;
                for (int i = 0; i < this._itemList.Count; i++) {
                    Item item = this._LogicalItem(i);
                    if (item.Pos + item.Len >= s) {
                        if (item.Pos > e) break;
                        for (int j = 0; j < item.Len; j++)
                            if (item.Pos + j >= s && item.Pos + j < e) font = font & item.Attr(j).font;
                    }
                }
                return font;
            }
        }

        /// <summary>
        /// Keeps the options' FontIndex in step with the selection so a font display can follow the
        /// caret.
        /// </summary>
        private void _SetSelectionFormatStatus() {
            if(this.Empty) return;
            this._options.FontIndex = this.GetRangeCommonFontIndex(this._sBase, this._sInsertion);
        }
        #endregion

        #endregion

        #region "Uniscribe management"

        /// <summary>
        /// Items receive the range in ascending order whichever end is the anchor.
        /// </summary>
        private void _UniscribeApplySelection() {
            int s1 = _sBase, s2 = _sInsertion, t;
            if (s2 < s1) { t = s2; s2 = s1; s1 = t; }
            for (int i = 0; i < this._itemList.Count; i++) {
                Item item = this._LogicalItem(i);
                item.SetSel(s1, s2);
            }
        }

        #region "Caret positioning, mouse, etc."

        /// <summary>
        /// Finds the item holding offset and asks it for caret coordinates.
        /// </summary>
        public void OffsetToXY(int offset, ref bool lineEnd, out int x, out int y) {
            int i;
            for (i = 0; i < this._itemList.Count; ++i) {
                Item item = _LogicalItem(i);
                if (offset >= item.Pos && offset < item.Pos + item.Len) {
                    item.CPToXY(offset, this._gRTL, ref lineEnd, out x, out y);
                    // EOL extra positions (e.g. end of an embedded international text)
                    if (lineEnd && offset == item.Pos && i > 0) {
                        Item prevIte = _LogicalItem(i - 1);
                        x = prevIte.LastCaretPos(RTL).X; y = prevIte.LastCaretPos(RTL).Y;
                    }
                    return;
                }
            }
            // Empty text puts the caret at the top corner on the paragraph's leading side. An
            // offset past the end goes after the last item and is flagged as a line end.
            if(this._itemList.Count == 0) {
                x = this.RTL ? this._bounds.Right : this._bounds.Left;
                y = this._bounds.Top;
            } else {
                Item item = this._LogicalItem(this._itemList.Count-1);
                x = item.LastCaretPos(RTL).X; y = item.LastCaretPos(RTL).Y;
                lineEnd = true;
            }
            
        }
        public int XYToOffset(int xpos, int ypos, out int snappedX, out int snappedY, out bool lineEnd) {
            bool t;
            // don't care about the RTL-ness of the clicked point
            return this.XYToOffset(xpos,ypos,out snappedX, out snappedY, out lineEnd, out t);
        }

        /// <summary>
        /// Clamps the point inside the bounds and above the last visual item's bottom, then asks
        /// items in display order until one returns a position other than -1. An empty list gives
        /// position 0 at the leading corner.
        /// </summary>
        public int XYToOffset(int xpos, int ypos, out int snappedX, out int snappedY, out bool lineEnd, out bool RTLPointed) {
            if (this._itemList.Count > 0) {
                xpos = xpos < this._bounds.Left ? this._bounds.Left : xpos;
                xpos = xpos >= this._bounds.Right ? this._bounds.Right - 1 : xpos;
                ypos = ypos < this._bounds.Top ? this._bounds.Top : ypos;
                ypos = ypos < 0 ? 0 : ypos;
                Item last = this._VisualItem(this._itemList.Count - 1);
                ypos = ypos >= last.Bottom ? last.Bottom - 1 : ypos;

                for (int i = 0; i < this._itemList.Count; i++) {
                    Item item = this._VisualItem(i);
                    int pos = item.SnapXYToCP(this.RTL, xpos, ypos, out snappedX, out snappedY, out lineEnd);
                    if (pos != -1) {
                        RTLPointed = item.RTL;
                        return pos;
                    }
                }
            }
            snappedX = this.RTL ? this._bounds.Right : this._bounds.Left;
            snappedY = this._bounds.Top;
            lineEnd = false;
            RTLPointed = this.RTL;
            return 0;
        }
        #endregion

        #region "Rendering functions"
        /// <summary>
        /// Lays out all items into lines from bounds.Y minus the scroll offset vpos. It assigns
        /// coordinates, line numbers and end-of-line flags, and fills _visualToLogicalList line by
        /// line. Returns the pixel height used, measured from bounds.Top in unscrolled coordinates.
        /// </summary>
        public int Render(Rectangle bounds, int vpos) {
            int returnValue = 0;
            _bounds = bounds;
            _visualToLogicalList.Clear();

            // paint list numbers (local is enough)
            int qix = 0;
            for (int i = 0; i < this._itemList.Count; i++) {
                Item item = this._LogicalItem(i);
                // Numbered tags get 1, 2, 3 and so on in logical order, restarting with every
                // Render.
                if (item.IsTag && item.ItemTag.Numbered) item.ItemTag.QIX = ++qix;
            }

            int lpos, ppos;
            // lpos is the screen y of the current line and ppos the logical index of its first
            // item.
            lpos = this._bounds.Y - vpos; ppos = 0;
            int lastshowitem, carried, line; carried = 0; line = 0;
            int remainingWidth = this._bounds.Right - this._bounds.Left;
            this._firstItemNotToShow = this._itemList.Count; // hopefully all show

            bool didBreak = false;
            while (ppos < this._itemList.Count) { /* begin main layout loop (break-measure) */
                int measuredWidth = carried;
                int carriedWidth = 0;
                lastshowitem = ppos;
                for (; lastshowitem < this._itemList.Count; lastshowitem++) {
                    Item item = this._LogicalItem(lastshowitem);
                    // Every item is reshaped and re-broken on each Render, replacing whitespace
                    // for display when ShowNonPrintable is set.
                    item.ShapeAndPlaceItem(item.ReplaceWS(_options.ShowNonPrintable), _lineHeight, this._uscFontList, _options, this._gRTL);
                    item.BreakLongLines(remainingWidth, _lineHeight, this._gRTL);
                    item.ClearTrunc();
                    // Truncation applies only with an ellipsis bitmap, and only when the line
                    // after the current one would fall below bounds.Bottom. The ellipsis width is
                    // then reserved.
                    bool willTruncate = (this._bmpTrunc != null && lpos + _lineHeight + _LogicalItem(ppos).TotalHeight > bounds.Bottom);
                    carriedWidth = willTruncate ? this._bmpTrunc.Width : 0;
                    // A lone space between two non-space items never causes a break, so it may
                    // overhang the right edge.
                    if (measuredWidth + item.TotalWidth > remainingWidth - carriedWidth && !this._SingleSpaceItem(lastshowitem)) {
                        /* too much width, it doesn't fit in */
                        if (lastshowitem == ppos && carried == 0) {  /* no skip, the item will just not fit */
                            ++lastshowitem;          /* do not skip: it fills the line */
                            measuredWidth = item._parts[0].Width;

                            if (willTruncate && !didBreak) {
                                didBreak = true;
                                returnValue = lpos + _lineHeight;
                                int count = 0;
                                // Counts the whole lines still fitting below. Example: lpos +
                                // lineHeight = 40, lineHeight 20 and Bottom 100 give count 3 and
                                // returnValue 100.
                                while(returnValue + _lineHeight <= bounds.Bottom) {
                                    count++;
                                    returnValue += _lineHeight;
                                }
                                item.SetTrunc(count, remainingWidth - carriedWidth, this._gRTL);
                            }
                            break;
                        } else {
                            // The item goes to the next line unless this line must carry the
                            // ellipsis.
                            if (!willTruncate || didBreak) {
                                break;
                            }
                            else {
                                /* forced truncating - truncate only one character: the remaining width of the item */
                                didBreak = true;
                                returnValue = lpos + _lineHeight;
                                // Multi-line items, items of the opposite direction, or a position
                                // past the list end, are not cut; the line simply ends.
                                if (lastshowitem >= this._itemList.Count || item.Multiline || item.RTL != this._gRTL) break;
                                // setTrunc always extends the availableWidth by trunc. in this case:
                                item.SetTrunc(0, Math.Max(1,remainingWidth - carriedWidth - measuredWidth), this._gRTL);
                                lastshowitem++;
                                measuredWidth += item.TotalWidth;
                                break;
                            }
                        }
                    }
                    measuredWidth += item.TotalWidth;
                }
                this._firstItemNotToShow = lastshowitem;
                // Places the line's items in visual order, starting at the right edge minus the
                // measured width for RTL, or at the left edge plus the carried width for LTR.
                if (lastshowitem != ppos) { /* minor optimization, if nothing is to be printed. */
                    int xStart = _gRTL ? _bounds.Right - measuredWidth : _bounds.Left + carried;
                    // visMap holds indices relative to ppos, so ppos is added back before the
                    // entry is stored.
                    int[] visMap = _BuildVisualMapping(ppos, lastshowitem - ppos);
                    for (int i = ppos; i < lastshowitem; i++) {
                        _visualToLogicalList.Add(visMap[i - ppos] + ppos);
                        Item item = _VisualItem(i);
                        item.SetXY(xStart, lpos, _lineHeight, RTL, _bounds);
                        item.Line = line;
                        // A multi-line item ends a line only when it is the last item. Otherwise
                        // the last item visually, which is the leftmost in RTL, gets the flag.
                        if (item.Multiline) 
                            item.EOL = lastshowitem == this._itemList.Count;
                        else item.EOL = RTL ? (i == ppos) : (i == lastshowitem - 1);
                        xStart += item.TotalWidth;
                    }
                    Item last = _VisualItem(lastshowitem - 1);
                    // A multi-line last item leaves the next line starting at its own
                    // NextLineOffset, with its final line's width carried in as the starting x.
                    lpos += last.NextLineOffset; carried = last.Carried;
                    // An extra line is added when the text ends in a multi-line item.
                    if (lastshowitem == this._itemList.Count && this._VisualItem(lastshowitem - 1).Multiline) lpos += _lineHeight;
                    ppos = lastshowitem;
                    line++; /* process line information(Item.Line) */
                } else {
                    Item item = this._LogicalItem(ppos - 1);
                    lpos += item.CarriedHeight; carried = 0; item.EOL = true;
                    /* this is really possible: when an item was carried and newly any of
                       its member (totalheight) doesn't fit at all, we should omit the line in this
                       case any use a prev/next line value as returnvalue */
                }
            } /* end main layout loop */


            // Without truncation, every item counts as shown and the height is the end of the last
            // line.
            if (!didBreak) {
                // all items shown, calc physical pos for text end.
                this._firstItemNotToShow = this._itemList.Count; /* for partially showed items */
                returnValue = lpos;
            }
            string msg;
            // Every item must have received exactly one visual slot; otherwise visual lookups
            // would be wrong, so layout fails loudly.
            if (this._visualToLogicalList.Count != this._itemList.Count) {
                msg = string.Format("VtoL = {0} items = {1}", this._visualToLogicalList.Count, this._itemList.Count);
                throw new ArgumentException(msg);
            }
            return returnValue - this._bounds.Top + vpos;
        }
        /// <summary>
        /// Paints the backgrounds of visible laid-out items that overlap rect, letting each item
        /// extend _selEmbedRect.
        /// </summary>
        void _PaintBackground(IntPtr hdc, Rectangle rect) {
            this._selEmbedRect = new Rectangle();
            for (int i = 0; i < this._firstItemNotToShow; i++) /* background(s) */ {
                Item item = this._VisualItem(i);
                if (item.Bottom >= rect.Top && item.Top <= rect.Bottom) item.PaintItemBackground(hdc, this._gRTL, _options, ref this._selEmbedRect);
            }
        }
        /// <summary>
        /// Each visible item selects its own GDI font, paints its glyphs, and the font is restored
        /// and deleted afterwards. The ellipsis is drawn on truncated items, or after a line-ending
        /// item other than the last, when the line below it would not fit.
        /// </summary>
        private void _PaintForeground(IntPtr hdc, Rectangle rect) {
            /* foreground, characters */
            for (int i = 0; i < this._firstItemNotToShow; i++) {
                Item item = this._VisualItem(i);
                if (item.Bottom >= rect.Top && item.Top <= rect.Bottom) /* only if visible */ {
                    UniscribeFont uscFont = this._uscFontList[item.Font];
                    IntPtr font = uscFont.font.ToHfont();
                    IntPtr oldFont = Gdi32.SelectObject(hdc, font);
                    item.PaintItemForeground(hdc, this._gRTL, _options, uscFont);

                    if (item.Truncated || ((_bmpTrunc != null) && (item.EOL) && (!object.ReferenceEquals(item, _LogicalItem(_itemList.Count - 1))))) {
                        using (Graphics g = Graphics.FromHdc(hdc)) {
                            if (item.Truncated) {
                                g.DrawImage(_bmpTrunc, item.TruncPos(_bmpTrunc.Width, _gRTL));
                            } else {
                                Point dst = new Point();
                                LinePart partx = item._parts[item._parts.Count - 1];
                                dst.Y = partx.Y;
                                dst.X = RTL ? partx.X - _bmpTrunc.Width : partx.X + partx.Width;
                                // Example: with a lineHeight of 20, an ellipsis at y 70 is drawn
                                // only if 110 exceeds bounds.Bottom.
                                if (dst.Y + 2 * _lineHeight > _bounds.Bottom) g.DrawImage(_bmpTrunc, dst);
                            }
                        }
                    }
                    Gdi32.SelectObject(hdc, oldFont);
                    Gdi32.DeleteObject(font);
                }
            }
        }
        /// <summary>
        /// Paints onto the device context clipped to rect. The opaque background pass runs before
        /// the transparent foreground, so glyphs overlay the selection highlight. The previous clip
        /// region is saved in hold and restored at the end.
        /// </summary>
        public void UniscribeTextOut(Graphics g, int xpos, int ypos, Rectangle rect) {
            /* Multiline: componenses xpos,ypos is redundant (TextOut variants) */
            if(this.Empty)
                return;

            IntPtr hdc = g.GetHdc();

            IntPtr hold = Gdi32.CreateRectRgn(0, 0, 1, 1);
            Gdi32.GetClipRgn(hdc, hold);
            RECT rc = new RECT(rect);
            IntPtr hrect = Gdi32.CreateRectRgnIndirect(ref rc);
            Gdi32.SelectClipRgn(hdc, hrect);
            /* fill entire client area */
            Gdi32.SetBkMode(hdc, Gdi32.OPAQUE);
            _PaintBackground(hdc, rect);
            Gdi32.SetBkMode(hdc, Gdi32.TRANSPARENT);
            _PaintForeground(hdc, rect);

            // The clip is then combined with the same region by XOR and the foreground is painted
            // again, before the original clip is restored.
            Gdi32.ExtSelectClipRgn(hdc, hrect, (int)Gdi32.CombineRgnStyles.RGN_XOR);
            Gdi32.SetBkMode(hdc, Gdi32.TRANSPARENT);

            this._PaintForeground(hdc, rect);

            Gdi32.SelectClipRgn(hdc, hold);
            Gdi32.DeleteObject(hrect);
            Gdi32.DeleteObject(hold);

            g.ReleaseHdc(hdc);
        }
        #endregion
        #region "Helper routines for drawing"
        /// <summary>
        /// Maps a logical index straight into _itemList.
        /// </summary>
        private Item _LogicalItem(int logicalIdx) {
            return this._itemList[logicalIdx];
        }

        /// <summary>
        /// Only valid after Render has filled _visualToLogicalList.
        /// </summary>
        private Item _VisualItem(int visualIdx) {
            int logicalIdx = this._visualToLogicalList[visualIdx];
            return this._LogicalItem(logicalIdx);
        }
        /// <summary>
        /// Passes the BIDI levels of count consecutive items to ScriptLayout. That gives, for each
        /// visual slot, the logical index relative to start. Returns null for zero items or when
        /// the call does not return zero.
        /// </summary>
        private int[] _BuildVisualMapping(int start, int count) {
            if (count != 0) {
                byte[] levels = new byte[count];
                int i;
                for (i = 0; i < count; i++)
                    levels[i] = this._LogicalItem(start + i).BIDI;
                int[] visualMap = new int[count];
                IntPtr hr = UniScribe.ScriptLayout(count, levels, visualMap, IntPtr.Zero);
                if (hr.Equals(IntPtr.Zero)) {
                    return visualMap;
                }
            }
            return null;
        }
        #endregion
        #endregion
        #region "Item analysis and management"
        /// <summary>
        /// Itemizes input and appends Items to _itemList. Returns false only when itemization
        /// fails. A first pass fills the per-character Attr entries and the word stops. A second
        /// pass cuts items wherever a boundary condition holds after a character.
        /// </summary>
        unsafe bool _BuildMergedItemList(string input, Attr[] attrList, InlineObject[] tags) {
            IntPtr hr;
            int numScripts = 0;
            ScriptProperties** scriptProps = null;
            hr = UniScribe.ScriptGetProperties(&scriptProps, ref numScripts);
            uint maxItems = 1;
            ScriptItem[] items = null;
            uint numItems = 0;
            // Uniscribe reports E_OUTOFMEMORY while the buffer is too small, so the buffer size
            // doubles through 2, 4, 8 and so on until it succeeds.
            do {
                maxItems *= 2;
                items = new ScriptItem[maxItems];
                hr = UniScribe.ScriptItemize(input, input.Length, items.Length, ref this._sc, ref this._ss, items, ref numItems);
            } while (hr == (IntPtr)Item.E_OUTOFMEMORY);
            if (!hr.Equals(IntPtr.Zero)) return false;

            // Analyze things line Word, cursor movements, etc.
            ScriptLogAttr[] logattr = new ScriptLogAttr[input.Length];
            for (int i = 0; i < numItems; i++) {
                int pos = items[i].iCharPos;
                // Uniscribe writes an extra terminating entry after numItems, and that entry's
                // iCharPos gives the end of the last run.
                int len = items[i + 1].iCharPos - pos;

                // SA ( ... , SCRIPT_LOGATTR *pla (out)
                // SCRIPT_ANALYSIS is got from ScriptItem, ScriptItem contains (in) 
                fixed (ScriptLogAttr* psla = &logattr[items[i].iCharPos])
                    hr = UniScribe.ScriptBreak(input.Substring(pos, len), len, ref items[i].analysis, psla);
                for (int j = 0; j < len; j++) {
                    // ScriptItem -> ScriptAnalysis -> (eScript) - script ID
                    attrList[pos + j].itemStart = (j == 0);
                    attrList[pos + j].scNo = items[i].analysis.eScript;
                    attrList[pos + j].CJK = CJK.IsCJK(input[pos + j]);
                    attrList[pos + j].fCJKBreak = CJK.CJKBreak(input[pos + j]);
                    attrList[pos + j].fCJK_OP = CJK.CJK_OP(input[pos + j]);
                    attrList[pos + j].fCJK_CL = CJK.CJK_CL(input[pos + j]);
                    attrList[pos + j].fPunct = Char.IsPunctuation(input[pos + j]);
                    attrList[pos + j].fBidiStrong = CharacterInfo.Instance.IsBiDiStrong(input[pos + j]);
                    // The run's level sets fRTL for strong characters, or when no force flag is
                    // set, or when the analysis has fRTL and fLayoutRTL disagreeing. Otherwise the
                    // earlier value stays.
                    if (attrList[pos + j].fBidiStrong || !attrList[pos + j].fRTLForce
                        || items[i].analysis.fRTL != items[i].analysis.fLayoutRTL)
                        attrList[pos + j].fRTL = (items[i].analysis.state.uBIDILevel % 2) == 1;
                    // Extra word stops go at a switch from non-punctuation to punctuation, at the
                    // first non-whitespace character after punctuation, and at each tag
                    // placeholder. Example: in "ab,cd" positions 2 and 3 become stops.
                    if ((pos + j > 0) && attrList[pos + j].fPunct && !attrList[pos + j - 1].fPunct) logattr[pos + j].fWordStop = true;
                    if (pos + j > 0 && !attrList[pos + j].fPunct && !logattr[pos + j].fWhiteSpace && attrList[pos + j - 1].fPunct)
                        logattr[pos + j].fWordStop = true;
                    if (input[pos + j] == '\ufffc') logattr[pos + j].fWordStop = true;
                }
            }
            int itemPos = 0;
            for (int i = 0; i < numItems; i++) {
                int pos = items[i].iCharPos;
                int len = items[i + 1].iCharPos - pos;
                ScriptProperties* tprops = scriptProps[items[i].analysis.eScript];
                ScriptProperties* tnprops = scriptProps[items[i + 1].analysis.eScript];
                // Matches optional spaces or punctuation, then '-' and a digit.
                Regex hyphenSeeking = new Regex("[ \\p{P}]*-[0-9]");
                for (int j = 0; j < len; j++) {
                    // logattr[pos + j] describes the character.
                    int attrIdx = pos + j;
                    char c = input[attrIdx];
                    char cn = (attrIdx < input.Length - 1) ? input[attrIdx + 1] : '\0';
                    // After a character in the range 0x0590 to 0x05FF, a match starting right
                    // after it marks the hyphen. Example: with c at 10 and "-5" following, the
                    // match is at 11 with length 2, so index 11 gets fH7.
                    if (0x0590 <= c && c < 0x0600) {
                        Match ma = hyphenSeeking.Match(input, attrIdx + 1);
                        if (ma.Success && ma.Index == attrIdx + 1)
                            attrList[attrIdx + ma.Length - 1].fH7 = true;
                    }

                    // The last character always ends an item, and because it is tested first, the
                    // reads at attrIdx + 1 below are never reached for it. Other ends include
                    // tabs, carriage returns, tag placeholders, U+200E and U+200F, whitespace,
                    // complex-script run ends, direction changes, fH7, CJK breaks and font
                    // changes.
                    if (attrIdx == input.Length - 1 || c == '\ufffc' || cn == '\ufffc'
                        || c == '\t' || cn == '\t' || c == '\r' || cn == '\r'
                        || c == '\u200e' || cn == '\u200e'
                        || c == '\u200f' || cn == '\u200f'
                        || logattr[attrIdx].fWhiteSpace || logattr[attrIdx + 1].fWhiteSpace
                        || ((j == len - 1) && tprops->fComplex) || ((j == len - 1) && tnprops->fComplex)
                        || attrList[attrIdx].fRTL != attrList[attrIdx + 1].fRTL
                        || attrList[attrIdx].fH7 || ((attrList[attrIdx].fCJKBreak || attrList[attrIdx + 1].fCJKBreak)
                                    && (!(attrList[attrIdx].fCJK_OP || attrList[attrIdx + 1].fCJK_CL)))
                        || ((tprops->fNeedsWordBreaking && logattr[attrIdx + 1].fSoftBreak)
                            || attrList[attrIdx].font != attrList[attrIdx + 1].font)) {
                        // Tab and carriage return items keep the neutral control analysis; other
                        // items copy their run's analysis and override its level.
                        ScriptAnalysis sca = this._ctrlSA;
                        switch (c) {
                            case '\t':
                            case '\r':
                                break;
                            default:
                                sca = items[i].analysis;
                                // An item ending on a marked hyphen is forced RTL at level 1.
                                if (attrList[attrIdx].fH7) {
                                    attrList[itemPos].fRTL = true;
                                    sca.state.uBIDILevel = 1;
                                    sca.fRTL = (sca.state.uBIDILevel % 2) == 1;
                                    sca.fLayoutRTL = (sca.state.uBIDILevel % 2) == 1;
                                } else {
                                    // Level 1 when the item's first character is RTL; otherwise 2
                                    // in an RTL paragraph, which keeps LTR text embedded, or 0 in
                                    // an LTR one.
                                    sca.state.uBIDILevel = attrList[itemPos].fRTL ? (ushort)(1) : (ushort)(this.RTL ? 2 : 0);
                                    sca.fRTL = (sca.state.uBIDILevel % 2) == 1;
                                    sca.fLayoutRTL = (sca.state.uBIDILevel % 2) == 1;
                                }
                                break;
                        }
                        
                        // Create a new Item with the attributes of the current
                        // run. i.e. analysis, state, position.
                        Item newItem = new Item(itemPos, input.Substring(itemPos,
                                        attrIdx - itemPos + 1), sca, attrList, logattr, tags);
                        this._itemList.Add(newItem);
                        itemPos = attrIdx + 1;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Itemizes a single space once to capture a neutral analysis for tab and carriage return
        /// items. It relies on _sc and _ss being set before it runs.
        /// </summary>
        private void _InitCtrlAnalysis() {
            string s = " ";
            ScriptItem[] ksItems = new ScriptItem[2];
            uint ksItemCount = 0;
            UniScribe.ScriptItemize(s, s.Length, ksItems.Length, ref this._sc, ref this._ss, ksItems, ref ksItemCount);
            this._ctrlSA = ksItems[0].analysis;
        }
        /// <summary>
        /// Empty input adds no items and still counts as success.
        /// </summary>
        private bool _UniscribeAnalyze(string input, Attr[] attrs, InlineObject[] tags) {
            if (input.Length == 0) return true;
            if (!this._BuildMergedItemList(input, attrs, tags)) return false;
            return true;
        }
        #region "Insertion and editing (arbitrary range)"

        /// <summary>
        /// For a replacement of [start,end), returns the unchanged text before and after it inside
        /// the affected items, with their attributes and tags. startItem and endItem bound the
        /// items to replace, with endItem exclusive. The context is widened item by item until it
        /// holds a bidi-strong character in an item at the paragraph's base level, so re-itemizing
        /// it gives the same directions.
        /// </summary>
        private void _GetEmbeddingData(int start, int end, out string prefix, out string suffix, out List<Attr> attrPrefix, out List<Attr> attrSuffix, out List<InlineObject> tagPrefix, out List<InlineObject> tagSuffix, out int startItem, out int endItem) {
            Item item = null;
            prefix = ""; attrPrefix = new List<Attr>(); tagPrefix = new List<InlineObject>();
            suffix = ""; attrSuffix = new List<Attr>(); tagSuffix = new List<InlineObject>();
            startItem = 0; endItem = this._itemList.Count;
            // Inserting at the end of the text starts with no items and an empty prefix. Empty
            // text returns at once with the whole empty range.
            if (start == this.ContentSize) {
                if (start == 0) { return; }
                startItem = this._itemList.Count; endItem = this._itemList.Count;
            } else {
                bool startFound = false, endFound = false;
                for (int i = 0; i < this._itemList.Count; i++) {
                    item = this._LogicalItem(i);
                    // The item containing end is included, so endItem is one past it.
                    if (start >= item.Pos && start < item.Pos + item.Len) { startFound = true; startItem = i; if (endFound) { break; } }
                    if (end >= item.Pos && end < item.Pos + item.Len) { endFound = true; endItem = i + 1; if (startFound) { break; } }
                }
            }

            byte ourBIDI = RTL ? (byte)1 : (byte)0;
            bool isStrong = false;
            if (startItem < this._itemList.Count) {
                item = this._LogicalItem(startItem);
                // Part of the start item before start, e.g. start 7 inside an item at Pos 5 gives
                // 2 characters.
                prefix = item.Text.Substring(0, start - item.Pos);
                attrPrefix = (new List<Attr>(item.AttrList())).GetRange(0, start - item.Pos);
                if (item.IsTag && prefix.Length > 0) {
                    InlineObject tag = (InlineObject)item.ItemTag.Clone();
                    tag.Pos = 0;
                    tagPrefix.Add(tag);
                }
                for (int i = 0; i < attrPrefix.Count; i++) { Attr attr = attrPrefix[i]; isStrong = attr.fBidiStrong; if (isStrong) break; }
            }
            // Each earlier item added shifts the tags already collected by its length, since they
            // are now further from the new prefix start.
            while (startItem > 0 && (!isStrong || item.BIDI != ourBIDI)) {
                item = this._LogicalItem(startItem - 1);
                prefix = item.Text + prefix;
                List<Attr> lAttr = new List<Attr>(item.AttrList()); lAttr.AddRange(attrPrefix); attrPrefix = lAttr;
                for (int i = 0; i < tagPrefix.Count; i++) { InlineObject tmpTag = tagPrefix[i]; tmpTag.Pos += item.Len; tagPrefix[i] = tmpTag; }
                if (item.IsTag) {
                    InlineObject tag = (InlineObject)item.ItemTag.Clone();
                    tag.Pos = 0;
                    tagPrefix.Add(tag);
                }
                if (!isStrong) for (int i = 0; i < item.Len; i++) { Attr attr = item.Attr(i); isStrong = attr.fBidiStrong; if (isStrong) break; }
                startItem -= 1;
            }
            // Now not only the end part of the text is valid: the other fields are also.
            if (end == ContentSize) return;
            item = this._LogicalItem(endItem - 1);
            suffix = item.Text.Substring(end - item.Pos);
            // The rest of the end item after end, e.g. end 9 in an item at Pos 5 with Len 6 gives
            // 2 characters.
            attrSuffix = new List<Attr>(item.AttrList()).GetRange(end - item.Pos, item.Pos + item.Len - end);
            if (item.IsTag && suffix.Length > 0) {
                InlineObject tag = (InlineObject)item.ItemTag.Clone();
                tag.Pos = suffix.Length - 1;
                tagSuffix.Add(tag);
            }
            isStrong = false;
            for (int i = 0; i < attrSuffix.Count; i++) { Attr attr = attrSuffix[i]; isStrong = attr.fBidiStrong; if (isStrong) break; }
            // Extends the suffix forward under the same strong-character rule, with tag positions
            // counted from the suffix start.
            while (endItem < this._itemList.Count && (!isStrong || item.BIDI != ourBIDI)) {
                item = this._LogicalItem(endItem);
                suffix = suffix + item.Text;
                attrSuffix.AddRange(new List<Attr>(item.AttrList()));
                if (item.IsTag) {
                    InlineObject tag = (InlineObject)item.ItemTag.Clone();
                    tag.Pos = suffix.Length - 1;
                    tagSuffix.Add(tag);
                }

                if (!isStrong) for (int i = 0; i < item.Len; i++) { Attr attr = item.Attr(i); isStrong = attr.fBidiStrong; if (isStrong) break; }
                endItem += 1;
            }
            return;
        }

        bool _CheckItemListIntegrity() {
            int p = 0;
            for (int i = 0; i < this._itemList.Count; i++) {
                if (this._itemList[i].Pos != p) {
                    return false;
                }
                p += this._itemList[i].Len;
            }


            return true;
        }
        /// <summary>
        /// Removes items [startItem,endItem), inserts newItems, whose positions start at 0, and
        /// shifts everything after by the length difference. Returns the removed items rebased to
        /// start at 0, so they can be reinserted later.
        /// </summary>
        private List<Item> _ReplaceItems(List<Item> newItems, int startItem, int endItem, int newCaretPos) {
            /* startItem -indexed item will be the beginning of the transformed area,
               startItem0 = this->itemList.items[startItem]
               endItem will be a displaced item, that could be _affected_ by spoiled overlaps
                  - this may be the item just immediately after the end of the replaced area, but maybe not only that item.
                  - this is need to be checked item by item (item->scNo vs nextItem->scNo,
                         item->scNo vs script ID or overlapped style items), because displaced_main pos and the
                         position where the next (endItem0 = compositeData.items[endItem]) appears.
            */
            int start, end;
            start = (startItem < this._itemList.Count) ? this._LogicalItem(startItem).Pos : this.ContentSize;
            end = (endItem < this._itemList.Count) ? this._LogicalItem(endItem).Pos : this.ContentSize;
            
            /* Pos of the text input (pure part) acc. to text buffer. */
            int editPos = newItems.Count == 0 ? 0 : newItems[newItems.Count - 1].Pos + newItems[newItems.Count - 1].Len;
            // Example: replacing items covering 10..20 with 14 characters of new items gives
            // offset +4 for all following items and tags.
            int offset = editPos - (end - start);

            /* Resetting positions */
            int n;
            for (n = endItem; n < this._itemList.Count; n++) {
                Item item = this._LogicalItem(n);
                item.Pos += offset;
                if (item.IsTag) item.ItemTag.Pos += offset;
            }
            for (n = 0; n < newItems.Count; n++) {
                Item item = newItems[n];
                item.Pos += start;
                if (item.IsTag) item.ItemTag.Pos += start;
            }

            // Removed items are rebased so the first starts at 0, the same form in which newItems
            // arrive, which lets undo and redo swap lists.
            var oldItems = new List<Item>(this._itemList.GetRange(startItem, endItem - startItem));

            // Positions relative to the UniscribeData, not absolute positions.
            if (oldItems.Count != 0) {
                offset = oldItems[0].Pos;
                for (int xx = 0; xx < oldItems.Count; xx++) {
                    Item item = oldItems[xx];
                    item.Pos -= offset;
                    if (item.IsTag) item.ItemTag.Pos -= offset;
                }
            }
            this._itemList.RemoveRange(startItem, endItem - startItem);
            this._itemList.InsertRange(startItem, newItems);

            // Removed items leave every spelling queue, and new items are queued for checking.
            foreach (Item item in oldItems) {
                this._toBeAnalyzed.Remove(item._ID);
                this._waitForCaret.Remove(item._ID);
                this._waitForResult.Remove(item._ID);
            }

            foreach (Item item in newItems) {
                this._toBeAnalyzed[item._ID] = item;
            }

            this._CheckSpellingComplete();
            // Items the caret touches are held back until it moves away.
            this.SendForSpelling(newCaretPos);

            return oldItems;
        }

        #region "Public editing interface"
        /// <summary>
        /// Replaces [start,end) with newText, its attributes and its tags. Default formatting is
        /// used when newAttrs is null. Returns the caret position after the inserted text.
        /// </summary>
        public int Replace(int start, int end, string newText, Attr[] newAttrs, InlineObject[] newTags) {
            if (end < start) { int t = end; end = start; start = t; }
            string prefix, suffix;
            int startItem, endItem;
            List<Attr> oldPrefixAttrs, oldSuffixAttrs;
            List<InlineObject> oldPrefixTags, oldSuffixTags;
            this._GetEmbeddingData(start, end, out prefix, out suffix, out oldPrefixAttrs, out oldSuffixAttrs,
                          out oldPrefixTags, out oldSuffixTags, out startItem, out endItem);


            // remapping attributes and tags
            List<InlineObject> allTags = new List<InlineObject>(oldPrefixTags);
            int newSelPos = 0;
            // The caller's tag objects are shifted in place to positions inside the composite
            // string.
            if (newTags != null) foreach (InlineObject tag in newTags) { tag.Pos += prefix.Length; allTags.Add(tag); }
            foreach (InlineObject tag in oldSuffixTags) {
                InlineObject tmpTag = (InlineObject)tag.Clone();
                tmpTag.Pos += prefix.Length + newText.Length;
                allTags.Add(tmpTag);
            }

            // Composite text is itemized as a whole so that direction and break decisions see the
            // surrounding context.
            String newComposite = prefix + newText + suffix;
            newSelPos += newText.Length;

            List<Attr> newPrefixSuffixAttrs = new List<Attr>(oldPrefixAttrs);
            if (newAttrs != null) newPrefixSuffixAttrs.AddRange(newAttrs);
            else newPrefixSuffixAttrs.AddRange(Attr.DefaultFormatting(newText.Length));
            newPrefixSuffixAttrs.AddRange(oldSuffixAttrs);
            /* remove curly attribute: analyzing again */
            for(int i = 0; i < newPrefixSuffixAttrs.Count; ++i) {
                Attr a = newPrefixSuffixAttrs[i];
                a.curly = false;
                newPrefixSuffixAttrs[i] = a;
            }
            byte BIDI = (byte)(RTL ? 1 : 0);

            // compositeData shares the font array and its items move into this list, so it is not
            // disposed; its Dispose would release both.
            UniscribeData compositeData = new UniscribeData(newComposite, newPrefixSuffixAttrs.ToArray(), allTags.ToArray(), _uscFontList, BIDI, _options);

            // beware: the prefix & suffix (found) tags and attributes are needed only for prefix/suffix search
            // *these* tags and tokens does not got into Undo buffer.
            List<Item> newItems = new List<Item>();
            // Clones form the undo record's new list, while the originals go into this list.
            for (int i = 0; i < compositeData._itemList.Count; i++) {
                newItems.Add((Item)compositeData._LogicalItem(i).Clone());
            }
            List<Item> oldItems = this._ReplaceItems(compositeData._itemList, startItem, endItem, start + newSelPos);

            // Records the first replaced item index, the caret before the edit, the caret after
            // it, and the new and removed item lists.
            EditItem item = new EditItem(startItem, InsPos(), start + newSelPos, newItems, oldItems);
            if(this.RaiseUndoRedoChanged != null) {
                this.RaiseUndoRedoChanged(item);
            }

            return start + newSelPos;
        }
        /// <summary>
        /// Works on a clone of the entry rather than the entry passed in. It swaps the entry's new
        /// items back for its old ones starting at the same item index and returns the caret
        /// position from before the edit.
        /// </summary>
        public int Undo(IUndoRedo urItem) {
            if(urItem.GetType() != typeof(EditItem)) throw new InvalidCastException("Invalid undo-redo type");
            EditItem editItem = (urItem as EditItem).Clone() as EditItem;

            if(editItem == null) return this.InsPos();
            this._ReplaceItems(editItem.OldList, editItem.Pos, editItem.Pos + editItem.NewList.Count, editItem.CaretBefore);

            return editItem.CaretBefore;
        }
        /// <summary>
        /// The inverse of Undo: it swaps the old items for the new ones and returns the caret
        /// position after the edit.
        /// </summary>
        public int Redo(IUndoRedo urItem) {
            if(urItem.GetType() != typeof(EditItem)) throw new InvalidCastException("Invalid undo-redo type");
            EditItem editItem = (urItem as EditItem).Clone() as EditItem;
            if(editItem == null) return this.InsPos();

            this._ReplaceItems(editItem.NewList, editItem.Pos, editItem.Pos + editItem.OldList.Count, editItem.CaretAfter);
            return editItem.CaretAfter;
        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Tag images are rebuilt from the current options, for example after a colour change.
        /// </summary>
        public void ReColorTags() {
            foreach (Item item in this._itemList) {
                if (item.IsTag) item.ItemTag.ReCreateImage(this._options);
            }
        }

        /// <summary>
        /// True only for a " " item that is neither first nor last and has non-space items on both
        /// sides.
        /// </summary>
        private bool _SingleSpaceItem(int i) {
            if(this._itemList.Count == 0 && i == 0) return false;
            Item item = this._itemList[i];
            if(item.Text != " ") return false;
            if(i == 0 || this._itemList[i-1].Text == " ") return false;
            if(i == this._itemList.Count - 1 || this._itemList[i+1].Text == " ") return false;
            return true;
        }

        /// <summary>
        /// Always disposes any existing ellipsis bitmap. With trunc true it builds a new one: a
        /// 1-pixel bitmap just provides a Graphics to measure "..." in the first font, and then a
        /// bitmap of that width and one line height is drawn in the text colour.
        /// </summary>
        internal void CreateTruncBmp(bool trunc) {
            if(this._bmpTrunc != null) { this._bmpTrunc.Dispose(); this._bmpTrunc = null; }
            if(trunc) {
                UniscribeFont uniFont = this._uscFontList[0];
                string sTrunc = "...";
                this._bmpTrunc = new Bitmap(1, uniFont.LineHeight());
                int width;
                using(Graphics tmpG = Graphics.FromImage(this._bmpTrunc)) {
                    width = (int) Math.Round(tmpG.MeasureString(sTrunc, uniFont.font).Width);
                }
                this._bmpTrunc.Dispose();
                this._bmpTrunc = new Bitmap(width, uniFont.LineHeight());
                using(Graphics tmpG = Graphics.FromImage(this._bmpTrunc)) {
                    using(SolidBrush txtBrush = new SolidBrush(this._options.GetColor(EditBoxColors.Text))) {
                        tmpG.DrawString(sTrunc, uniFont.font, txtBrush, 0.0f, 0.0f);
                        // In RTL the bitmap is mirrored horizontally.
                        if(this.RTL) this._bmpTrunc.RotateFlip(RotateFlipType.RotateNoneFlipX);
                    }
                }
            }
        }

        public delegate void PosFormatChanged();
        public delegate void UndoRedoNotifier(IUndoRedo urItem);
        public delegate void SelectionChanged();
        public delegate void AnalyzeSpellingDelegate(SpellingItem[] items);
        public delegate void SpellingCompleteDelegate();

        /// <summary>
        /// With reset, every item loses its spelling mark; otherwise only items whose mark is dirty
        /// lose it. Those items are queued unless they are a single space or a tag, and
        /// SendForSpelling then sends them.
        /// </summary>
        public void CollectAllForSpelling(bool reset) {
            foreach(Item item in this._itemList) {
                if(reset || item.CurlyDirty) {
                    item.Curly = false;
                    if(item.Text != " " && !item.IsTag)
                        this._toBeAnalyzed[item._ID] = item;
                }
            }
        }

        /// <summary>
        /// True when the caret lies from the item's start through its end, inclusive, and is not at
        /// 0. Example: an item at Pos 5 with Len 4 is touched by carets 5 to 9.
        /// </summary>
        private bool _CaretInterferes(Item item, int caretPos) {
            return (caretPos != 0) && (caretPos >= item.Pos) && (!(caretPos > item.Pos + item.Len));
        }

        /// <summary>
        /// Items held because the caret touched them are sent once it no longer does. The callback
        /// runs even when the list is empty.
        /// </summary>
        public void CheckCaretInterference(int caretPos) {
            if(this.AnalyzeSpelling == null) return;

            List<SpellingItem> list = new List<SpellingItem>();
            List<int> keysToBeRemoved = new List<int>();
            foreach(Item item in this._waitForCaret.Values) {
                if(!this._CaretInterferes(item, caretPos)) {
                    list.Add(new SpellingItem(item._ID, item.Text));
                    this._waitForResult[item._ID] = item;
                    keysToBeRemoved.Add(item._ID);
                }
            }
            foreach(int key in keysToBeRemoved) {
                this._waitForCaret.Remove(key);
            }
            this.AnalyzeSpelling(list.ToArray());
        }

        /// <summary>
        /// Drains _toBeAnalyzed: items touched by the caret go to _waitForCaret, and the rest are
        /// sent and move to _waitForResult.
        /// </summary>
        public void SendForSpelling(int caretPos) {
            if(this.AnalyzeSpelling == null) return;

            List<SpellingItem> list = new List<SpellingItem>();
            foreach(Item item in this._toBeAnalyzed.Values) {
                if(this._CaretInterferes(item, caretPos))
                    this._waitForCaret[item._ID] = item;
                else {
                    list.Add(new SpellingItem(item._ID, item.Text));
                    this._waitForResult[item._ID] = item;
                }
            }
            this._toBeAnalyzed.Clear();
            this.AnalyzeSpelling(list.ToArray());
        }

        /// <summary>
        /// Sends everything still queued or held, ignoring the caret.
        /// </summary>
        public void SendRemainingForSpelling() {
            if(this.AnalyzeSpelling == null) return;

            List<SpellingItem> list = new List<SpellingItem>();
            foreach(Item item in this._toBeAnalyzed.Values) {
                list.Add(new SpellingItem(item._ID, item.Text));
                this._waitForResult[item._ID] = item;
            }
            foreach(Item item in this._waitForCaret.Values) {
                list.Add(new SpellingItem(item._ID, item.Text));
                this._waitForResult[item._ID] = item;
            }
            this._toBeAnalyzed.Clear();
            this._waitForCaret.Clear();
            this.AnalyzeSpelling(list.ToArray());
        }

        /// <summary>
        /// Clears all marks and queues, so results arriving later are ignored because their IDs are
        /// no longer awaited.
        /// </summary>
        public void StopSpelling() {
            foreach(Item item in this._itemList) {
                item.Curly = false;
            }
            this._waitForCaret.Clear();
            this._waitForResult.Clear();
            this._toBeAnalyzed.Clear();
        }

        /// <summary>
        /// Applies results only for awaited IDs and removes each of them. Returns true when at
        /// least one item newly gained an error mark.
        /// </summary>
        public bool ProcessSpellingResults(SpellingResult[] results) {
            bool hadErrors = false;
            foreach(SpellingResult sr in results) {
                if(this._waitForResult.ContainsKey(sr.ItemID)) {
                    if(sr.SpellingError) {
                        Item item = this._waitForResult[sr.ItemID];
                        hadErrors |= !item.Curly;
                        item.Curly = true;
                    }
                    this._waitForResult.Remove(sr.ItemID);
                }
            }
            this._CheckSpellingComplete();
            return hadErrors;
        }

        /// <summary>
        /// True only when nothing is queued, held or awaited.
        /// </summary>
        public bool AllItemsSpellChecked {
            get {
                return (this._toBeAnalyzed.Count == 0) && (this._waitForCaret.Count == 0) && (this._waitForResult.Count == 0);
            }
        }

        /// <summary>
        /// Called after results arrive and after each edit, so completion is reported as soon as
        /// all queues are empty.
        /// </summary>
        private void _CheckSpellingComplete() {
            if(this.RaiseSpellingComplete != null && this.AllItemsSpellChecked) this.RaiseSpellingComplete();
        }
    }
}
