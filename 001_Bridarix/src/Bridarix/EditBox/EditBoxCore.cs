using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using RentaZo.Common.Doc;
using RentaZo.Common;
using Uniscribe;
using Attr = Uniscribe.Attr;

namespace Bridarix.EditBox
{
	// useful enums
	public enum Texts{URGeneral,
		URType,
		URDelete,
		URDeleteSelection,
		URDeleteWord,
		URCut,
		URPaste,
		URMove,
		URFormat,
		URDrop,
		URAutoCorrect,
		URReplace,
		URIME,
		URTOGGLECASE}
	public enum EditBoxColors{Background0,
		Background1, Background2, Background3,
		Background4, SelBackground, Text, SelText,
		Highlight1, Highlight2,Highlight3,Highlight4,
		SegPartText,
		ITagBorder,
		ITagBackground,
		ITagText,
		SpecialITagBorder,
		SpecialITagBackground,
		SpecialITagText,
        UseBackColor
	}

    public enum EditBoxAncestor {UserControl,RichtTextBox}

	#region EditBoxEvents

	public delegate void ItemSizeChangedHandler();
	public delegate void KeyPressedHandler(KeyEventArgs e);
	public delegate void MouseDoubleClickHandler (Control sender,MouseEventArgs m);
	public delegate void CaretRunOutAtTopHandler (Control sender,int x);
	public delegate void CaretRunOutAtBottomHandler (Control sender,int x);
	public delegate void TabPressedHandler (Control sender);
	public delegate void InsertionShortcutPressedHandler(int shortcutNum);
	public delegate void GridNavigationKeyHandler(KeyEventArgs e);
	public delegate void FormatDisplayHandler();
	public delegate void SelectionChangedHandler();
	public delegate void UndoRedoNotifier(IUndoRedo urItem);
	public delegate void SignalHighlightDoubleClickHandler(int HL,int pos);
    public delegate void SpellingCompleteDelegate(Control sender);
	#endregion

	#region Interfaces 
	/// <summary>
	/// The action text's provider uses this interface to decouple itself fromthe undo redo class
	/// </summary>
	public interface ITextProvider
	{
		string GetText(Texts what);
	}
	/// <summary>
	/// This interface is used manage undo redo functions
	/// </summary>
	public interface IUndoRedo: ICloneable
	{
		bool Mark {
			get;
			set;
		}
		string DisplayText {
			get;
			set;
		}
		string Text {
			get;
		}
	}

    /// <summary>
    /// Maps each EditBoxColors entry to an actual color, so the palette can be swapped without
    /// touching drawing code.
    /// </summary>
    public interface IAppearanceOptions {
        Color GetColor(EditBoxColors ebColor);
    }

    public interface IGraphicsProvider : IDisposable {
        RentaZo.Common.InlineTagShowState InlineTagShowState { get;}
        bool ShowNonPrintable { get; }
		Font GetDisplayFont(uint fontIX,bool CJK);
    }
	/// <summary>
	///  This interface is for the public face of the EditBox
	///  Test properties are also visible here
	/// </summary>
	public interface IEditBoxTest: IEditBox 
	{
		Meter MDraw
		{ get; set;}
		Meter MPaint
		{ get; set;}
		Meter MAnalyse
		{ get; set;}
		// cursor movement functions
		void CaretNextChar();
		void CaretPrevChar();
		void CaretNextWord();
		void CaretPrevWord();
		void CaretLineDown();
		void CaretLineUp();
		void CaretLineStart();
		void CaretLineEnd();
		void CaretDocumentStart();
		void CaretDocumentEnd();
		/// <summary>
		/// Test hook that sets or clears the curly flag on the range from s to e.
		/// </summary>
		void SetRangeCurly(int s,int e,bool curly);
		void InsertTag(string name, EbTag.OpeningType open);
		bool LineEnd { get;}
		int LastX { get; } // caret x pos in !script segment pos
	}

	/// <summary>
	/// Public surface of the edit box. It extends IEditSpellingSink, so every box can also receive
	/// spelling results.
	/// </summary>
	public interface IEditBox:IDisposable,IEditSpellingSink
	{
	
		bool Test 
		{
			set;
			get;
		}
		/// <summary>
		/// Vertical scroll position.
		/// </summary>
		int VPos	// vertical scroll position
		{
			get;
			set;
		}
        EditBoxOptions Options { get; }
        void SetOption(string name,bool value);
        ITextProvider TextProvider {set;}
        IAppearanceOptions AppearanceOptions { set; }
        IGraphicsProvider GraphicsProvider { set; }
        // Events
        event ItemSizeChangedHandler ItemSizeChanged ;
        event KeyPressedHandler KeyPressed;
        event MouseDoubleClickHandler MouseDoubleClick;
        event CaretRunOutAtTopHandler CaretRunOutAtTop;
        event CaretRunOutAtBottomHandler CaretRunOutAtBottom;
        event TabPressedHandler TabPressed;
        event InsertionShortcutPressedHandler InsertionShortcut;
        event GridNavigationKeyHandler GridNavigationKey;
        event MouseSB.Handler MouseSBH;
        event MouseSB.DragDropHandler DragDropH;
        event MouseSB.DragOverHandler DragOverH;
        event FormatDisplayHandler PosFormatChanged;
        event SelectionChangedHandler SelectionChanged;
        event UndoRedoNotifier UndoRedoChanged;
		event SignalHighlightDoubleClickHandler SignalHighlightDoubleClick;
        event SpellingCompleteDelegate SpellingComplete;
		void SetFocus();
		void SetSize(int width,int minHeight);
		/// <summary>
		/// height of the first line (the line we edit)
		/// </summary>
		int LineHeight {get;  }
		/// <summary>
		/// max height in pixels when the control will grow
		/// if text contents exceed this limit the text will be truncated
		/// </summary>
		int MaxHeight { get;  set;}
		/// <summary>
		/// gives the height of the text drawn with a certain width
		/// </summary>
		int TextHeight(int width,int maxHeight);
		/// <summary>
		/// handles the wheel in this control. if the wheel up or down 
		/// moves the caret to a different line this returns true
		/// </summary>
		bool HandleWheel(MouseEventArgs e);
		void SimulateClick(int xp,int yp);
		EditBoxColors BGColor { get; set;}
		bool SupressCaret {set;}
		int YBorder 
		{
			get;
			set;
		}
		int XBorder
		{
			get;
			set;
		}
		bool DoubleClickEnabled {
			get;
			set;
		}
		// These functions are for filtering keyboard input
		// bugfix as described in 
		// http://support.microsoft.com/default.aspx?scid=kb;en-us;q188857
		// to be called in the OnLoad and the OnUnload events
		void SwallowKeyboardInput();
		void ProcessKeyboardInput();
		bool PreFilterMessage(ref Message m);
		void CopyToClipBoard(bool cut);
		bool CanPasteFromClipboard 
		{ get;}
		void PasteFromClipBoard(bool purgeSpecialChars);
		// readonly mode
		bool ReadOnly {get;set;}
		bool Selected
		{
			get;
		}
		/// <summary>
		/// Start and end are internal text positions, not the script positions returned by
		/// SegmentPos.
		/// </summary>
		void Replace(int start,int end,string s);
		
		/// <summary>
		/// replaces the selected amount of text with a mixed content
		/// and selects the newly inserted text (not the caret place!)
		/// If a new caret position is defined inside the inserted content
		/// the caret will be positioned at the end of the inserted text
		/// overriding the specified place
		/// </summary>
		void Replace(int start,int end,EditContent toInsert);
		
		bool ApplyFormatting(Uniscribe.Attr newAttr);
		int SelStart
		{
			get;
		}
		int SelEnd
		{
			get;
		}
		int InsPos
		{
			get;
		}
		/// <summary>
		/// internal text coordinates to script text coordinates
		/// Can be used to calculate the offsets of source
		/// tags in target segment position.
		/// If the function ecounters a tag in the content with
		/// number 'n' tagNumToPos will keep the 'n' value. This can be
		/// later used to calculate the offset in tag numbers.
		/// </summary>
		int SegmentPos(int pos);
		int SegmentPos(int pos,out int tagNumToPos);
		/// <summary>
		/// makes the selected string toogle lower, title and sentence case one by one
		/// </summary>
		void ToggleCase();
		/// <summary>
		/// returns the number of chars in the edit content
		/// </summary>
		int ContentSize { get;}
		/// <summary>
		/// returns the edited content
		/// </summary>
		EditContent Content 
		{
			get;
		}
		EditContent SelectedContent
		{
			get;
		}
		/// <summary>
		/// replaces the editbox's content with another
		/// content. Selection is set back to start
		/// </summary>
		void SetContent(EditContent content,bool RTL,bool includesSpellingFlags);
		void SetContent(EditContent content,bool RTL);
		bool Dirty 
		{
			get;
			set;
		}
		void SetSelection(int start,int end);
		void ClearSelection();
		void SelectAllText();
		bool Truncated 
		{
			get;
			set;
		}
		void SetCaret(int pos);
		bool UpDownLeaves
		{
			get;
			set;
		}
		/// <summary>
		/// Write-only; the coupled box on the other side is set through Couple, not through this
		/// property.
		/// </summary>
		IEditBox Master
		{
			set;
		}
		void Couple(IEditBox slave);
		void DeCouple();
		/// <summary>
		/// autocorrect for the current language can be set here
		/// </summary>
		IAutoCorrectEnvironment AutoCorrectEnvironment
		{set;}
		void TriggerSpelling();
		bool HasSpellingProvider
		{
			get;
		}
		/// <summary>
		/// Sends the items not yet checked to the spelling provider; AllItemsSpellChecked reports
		/// when none are left.
		/// </summary>
		void SpellcheckRemainingItems();
		bool AllItemsSpellChecked
		{
			get;
		}
        void SetSignalHighlightDoubleClick(int HLIndex,bool value);
		void ClearHL(int HLix);
		/// <summary>
		/// HLix selects one highlight layer; SetHL replaces that layer's whole array and ClearHL
		/// empties it.
		/// </summary>
		void SetHL(int HLix,HL[] value);
		void MarkFormattingChange();
		void Undo(IUndoRedo urItem);
		/// <summary>
		/// Order matters: reverse decides whether the list is walked from the end or from the
		/// start.
		/// </summary>
		void Undo(List<IUndoRedo> urItems, bool reverse);
		void Redo(IUndoRedo urItem);
		void Redo(List<IUndoRedo> urItems, bool reverse);
		bool Overwrite
		{
			get;
			set;
		}
		/// <summary>
		/// gets the rectangle of the selection
		/// </summary>
		Rectangle SelectionRectangle();
	}
	/// <summary>
	/// Analyze sends its results back through the sink's ResultsReady, either for one item or for a
	/// batch.
	/// </summary>
	public interface IEditSpellingProvider
	{
        void Analyze(IEditSpellingSink sender,SpellingItem item);
		void Analyze(IEditSpellingSink sender,SpellingItem[] items);
	}

	public interface IEditSpellingSink
	{
		IEditSpellingProvider SpellingProvider 
		{
			set;
		}
		void ResultsReady(SpellingResult[] results);
	}
	#endregion


	/// <summary>
	/// Our artificial brain: the editing behind EditBoxR. The text lives in a UniscribeData, which
	/// lays it out and draws it; the core turns keys, mouse and calls into its edits and moves,
	/// keeps the caret, the size and the scroll position, and raises the box's events.
	/// </summary>
	internal class EditBoxCore {
		const int HLLayers = 4;
		const string DragFormat = "Bridarix.EditContent";
		/// <summary>
		/// Characters typed by key combinations; a testOnly one is typed only in Test mode. A paste
		/// with purging drops every one of them.
		/// </summary>
		static readonly SpecChar[] _specChars = {
			new SpecChar(Keys.Control | Keys.Shift | Keys.Space, '\u00a0'),		// no-break space
			new SpecChar(Keys.Control | Keys.Shift | Keys.OemMinus, '\u2011'),	// non-breaking hyphen
			new SpecChar(Keys.Control | Keys.OemMinus, '\u00ad'),				// soft hyphen
			new SpecChar(Keys.Control | Keys.Shift | Keys.L, '\u200e', true),	// left-to-right mark
			new SpecChar(Keys.Control | Keys.Shift | Keys.R, '\u200f', true)	// right-to-left mark
		};
		/// <summary>
		/// The last content copied by any box: pasting the same text back brings its tags and
		/// formats with it.
		/// </summary>
		static EditContent _clipContent;
		static string _clipText;

		RichTextBox _owner;
		UniscribeData _data;
		EditBoxOptions _options = new EditBoxOptions();
		ITextProvider _textProvider = new DefaultTextProvider();
		IGraphicsProvider _graphics;
		IEditSpellingProvider _spelling;
		IAutoCorrectEnvironment _autoCorrect;
		Caret _caret = new Caret();
		internal IEditBox _myMaster;
		IEditBox _mySlave;
		bool[] _signalHL = new bool[HLLayers];
		bool _dirty, _truncated, _upDownLeaves, _overwrite, _supressCaret, _doubleClickEnabled = true;
		bool _swallow, _keyDone, _selecting, _dragPending, _dragSource, _droppedHere, _lineEnd;
		int _vpos, _maxHeight, _minHeight, _height, _xBorder = 2, _yBorder = 2, _lastX, _textHeight, _width = -1;
		Point _dragFrom;
		// What the next undo record is: its text ID and the argument of that text.
		Texts _urWhat;
		string _urArg = "";

		public Meter MDraw = new Meter();
		public Meter MPaint = new Meter();
		public Meter MAnalyse = new Meter();

		public EditBoxCore(RichTextBox owner) {
			_owner = owner;
			_owner.AcceptsTab = true;
			_owner.AllowDrop = true;
			_owner.SizeChanged += delegate { if (_owner.Width != _width) _Layout(); };
			_data = new UniscribeData("", new Attr[0], new InlineObject[0], _CreateFonts(), 0, _options);
			_Hook();
			_Layout();
		}

		#region Events
		public event ItemSizeChangedHandler ItemSizeChanged;
		public event KeyPressedHandler KeyPressed;
		public event MouseDoubleClickHandler MouseDoubleClick;
		public event CaretRunOutAtTopHandler CaretRunOutAtTop;
		public event CaretRunOutAtBottomHandler CaretRunOutAtBottom;
		public event TabPressedHandler TabPressed;
		public event InsertionShortcutPressedHandler InsertionShortcut;
		public event GridNavigationKeyHandler GridNavigationKey;
		public event MouseSB.Handler MouseSBH;
		public event MouseSB.DragDropHandler DragDropH;
		public event MouseSB.DragOverHandler DragOverH;
		public event FormatDisplayHandler PosFormatChanged;
		public event SelectionChangedHandler SelectionChanged;
		public event UndoRedoNotifier UndoRedoChanged;
		public event SignalHighlightDoubleClickHandler SignalHighlightDoubleClick;
		public event SpellingCompleteDelegate SpellingComplete;
		#endregion

		#region Settings
		public bool Test {
			get { return _options.Test; }
			set { _options.Test = value; }
		}
		public EditBoxOptions Options {
			get { return _options; }
		}
		/// <summary>
		/// Sets the bool option of that name in Options and lays the text out again.
		/// </summary>
		public void SetOption(string name, bool value) {
			System.Reflection.PropertyInfo p = typeof(EditBoxOptions).GetProperty(name);
			if (p == null || p.PropertyType != typeof(bool))
				throw new ArgumentException("No such option: " + name, "name");
			p.SetValue(_options, value, null);
			_Layout();
		}
		public ITextProvider TextProvider {
			set { _textProvider = value != null ? value : new DefaultTextProvider(); }
		}
		public IAppearanceOptions AppearanceOptions {
			set {
				_options.AppearanceOptions = value;
				_data.ReColorTags();
				_data.CreateTruncBmp(_truncated);
				_owner.Invalidate();
			}
		}
		/// <summary>
		/// The fonts, the tag display and the non-printable option come from the provider; the
		/// text is analysed again with the new fonts.
		/// </summary>
		public IGraphicsProvider GraphicsProvider {
			set {
				_graphics = value;
				if (value != null) {
					_options.TagState = value.InlineTagShowState;
					_options.ShowNonPrintable = value.ShowNonPrintable;
				}
				_data.Reload(_CreateFonts());
				_Hook();
				_Layout();
				_AfterMove(false);
			}
		}
		public IAutoCorrectEnvironment AutoCorrectEnvironment {
			set { _autoCorrect = value; }
		}
		public EditBoxColors BGColor {
			get { return _options.BGColor; }
			set { _options.BGColor = value; _owner.Invalidate(); }
		}
		public Color BackColor {
			set { _options.BackColor = value; _owner.Invalidate(); }
		}
		public bool SupressCaret {
			set { _supressCaret = value; _caret.Show(!value && _owner.Focused); }
		}
		public int YBorder {
			get { return _yBorder; }
			set { _yBorder = value; _Layout(); }
		}
		public int XBorder {
			get { return _xBorder; }
			set { _xBorder = value; _Layout(); }
		}
		public bool DoubleClickEnabled {
			get { return _doubleClickEnabled; }
			set { _doubleClickEnabled = value; }
		}
		public bool ReadOnly {
			get { return _options.ReadOnly; }
			set { _options.ReadOnly = value; }
		}
		public bool Overwrite {
			get { return _overwrite; }
			set { _overwrite = value; }
		}
		public bool UpDownLeaves {
			get { return _upDownLeaves; }
			set { _upDownLeaves = value; }
		}
		public bool Dirty {
			get { return _dirty; }
			set { _dirty = value; }
		}
		public Cursor DefaultCursor {
			get { return Cursors.IBeam; }
		}
		#endregion

		#region Content
		public int ContentSize {
			get { return _data.ContentSize; }
		}
		public EditContent Content {
			get { return _ContentOf(0, ContentSize); }
		}
		public EditContent SelectedContent {
			get { return _ContentOf(SelStart, SelEnd); }
		}
		public void SetContent(EditContent content, bool RTL) {
			SetContent(content, RTL, false);
		}
		/// <summary>
		/// Replaces the whole content; selection, scroll position and Dirty go back to their start.
		/// Spelling marks in the content are kept only when includesSpellingFlags says they are
		/// valid; otherwise every word goes to the spelling provider again.
		/// </summary>
		public void SetContent(EditContent content, bool RTL, bool includesSpellingFlags) {
			MAnalyse.Start();
			EditContent c = (EditContent)content.Clone();
			Attr[] attrs = c.Attrs;
			if (!includesSpellingFlags)
				for (int i = 0; i < attrs.Length; i++) attrs[i].curly = false;
			UniscribeData old = _data;
			_data = new UniscribeData(c.Text, attrs, c.Tags, _CreateFonts(), (byte)(RTL ? 1 : 0), _options);
			old.Dispose();
			_Hook();
			MAnalyse.Stop();
			_dirty = false;
			_vpos = 0;
			_lineEnd = false;
			if (_spelling != null) {
				_data.CollectAllForSpelling(!includesSpellingFlags);
				_data.SendForSpelling(0);
			}
			_Layout();
			_AfterMove(false);
		}
		/// <summary>
		/// Start and end are internal text positions. The caret goes after the new text, which
		/// takes the common format of the replaced range.
		/// </summary>
		public void Replace(int start, int end, string s) {
			if (ReadOnly) return;
			_Replace(start, end, s, _Attrs(_data.GetRangeCommonFontIndex(start, end), s.Length), null, Texts.URReplace, s);
		}
		public void Replace(int start, int end, EditContent toInsert) {
			if (ReadOnly) return;
			EditContent c = (EditContent)toInsert.Clone();
			int pos = _Replace(start, end, c.Text, c.Attrs, c.Tags, Texts.URReplace, "");
			SetSelection(Math.Min(start, end), pos);
		}
		public int SegmentPos(int pos) {
			int tagNumToPos;
			return _data.SegmentPos(pos, out tagNumToPos);
		}
		public int SegmentPos(int pos, out int tagNumToPos) {
			return _data.SegmentPos(pos, out tagNumToPos);
		}
		/// <summary>
		/// Puts a new tag as one placeholder character in place of the selection.
		/// </summary>
		public void InsertTag(string name, EbTag.OpeningType open) {
			if (ReadOnly) return;
			EbTag tag = new EbTag(name, open);
			_Replace(SelStart, SelEnd, "\ufffc", _Attrs(_options.FontIndex, 1), new InlineObject[] { tag }, Texts.URType, tag.URDisplayText);
		}
		/// <summary>
		/// Bold, italic and underline where newAttr differs from the format status (Options) are
		/// set on the whole selection as newAttr has them. Without a selection they become the
		/// format of the text typed next. True when the content changed.
		/// </summary>
		public bool ApplyFormatting(Attr newAttr) {
			if (ReadOnly) return false;
			uint changed = (newAttr.font ^ _options.FontIndex) & 7;
			if (!Selected) {
				_options.FontIndex = newAttr.font;
				_data.NotifyAboutFormat();
				return false;
			}
			if (changed == 0) return false;
			int bas = _data.SelBase(), ins = InsPos;
			EditContent c = SelectedContent;
			Attr[] attrs = c.Attrs;
			for (int i = 0; i < attrs.Length; i++) attrs[i].font = (attrs[i].font & ~changed) | (newAttr.font & changed);
			_Replace(SelStart, SelEnd, c.Text, attrs, c.Tags, Texts.URFormat, "");
			SetSelection(bas, ins);
			return true;
		}
		public void MarkFormattingChange() {
			_dirty = true;
			_data.NotifyAboutFormat();
		}
		/// <summary>
		/// Cycles the selected text through the states of Case; the selection stays.
		/// </summary>
		public void ToggleCase() {
			if (ReadOnly || !Selected) return;
			int bas = _data.SelBase(), ins = InsPos;
			EditContent c = SelectedContent;
			EditContent t = new Case(c, _data.WordStops(SelStart, SelEnd)).Toggle();
			if (t.Text == c.Text) return;
			_Replace(SelStart, SelEnd, t.Text, t.Attrs, t.Tags, Texts.URTOGGLECASE, "");
			SetSelection(bas, ins);
		}
		public void SetRangeCurly(int s, int e, bool curly) {
			_data.SetRangeCurly(s, e, curly);
			_owner.Invalidate();
		}
		#endregion

		#region Undo and redo
		public void Undo(IUndoRedo urItem) {
			_Done(_data.Undo(urItem));
		}
		public void Undo(List<IUndoRedo> urItems, bool reverse) {
			int pos = InsPos;
			for (int i = 0; i < urItems.Count; i++) pos = _data.Undo(urItems[reverse ? urItems.Count - 1 - i : i]);
			_Done(pos);
		}
		public void Redo(IUndoRedo urItem) {
			_Done(_data.Redo(urItem));
		}
		public void Redo(List<IUndoRedo> urItems, bool reverse) {
			int pos = InsPos;
			for (int i = 0; i < urItems.Count; i++) pos = _data.Redo(urItems[reverse ? urItems.Count - 1 - i : i]);
			_Done(pos);
		}
		#endregion

		#region Caret and selection
		public bool Selected {
			get { return _data.Selected(); }
		}
		public int SelStart {
			get { return Math.Min(_data.SelBase(), _data.InsPos()); }
		}
		public int SelEnd {
			get { return Math.Max(_data.SelBase(), _data.InsPos()); }
		}
		public int InsPos {
			get { return _data.InsPos(); }
		}
		public bool LineEnd {
			get { return _lineEnd; }
		}
		public int LastX {
			get { return _lastX; }
		}
		public Rectangle SelectionRectangle() {
			return _data.SelectionRectangle();
		}
		public void SetSelection(int start, int end) {
			_lineEnd = false;
			_data.SetSelection(start, end);
			_AfterMove(false);
		}
		public void SetCaret(int pos) {
			SetSelection(pos, pos);
		}
		public void ClearSelection() {
			SetCaret(InsPos);
		}
		public void SelectAllText() {
			SetSelection(0, ContentSize);
		}
		public void CaretNextChar() {
			_MoveTo(_data.NextChar(InsPos), false, false);
		}
		public void CaretPrevChar() {
			_MoveTo(_data.PrevChar(InsPos), false, false);
		}
		public void CaretNextWord() {
			_MoveTo(_data.NextWord(InsPos), false, false);
		}
		public void CaretPrevWord() {
			_MoveTo(_data.PrevWord(InsPos), false, false);
		}
		public void CaretLineDown() {
			_LineMove(false, false, true);
		}
		public void CaretLineUp() {
			_LineMove(true, false, true);
		}
		public void CaretLineStart() {
			_Home(false);
		}
		public void CaretLineEnd() {
			_End(false);
		}
		public void CaretDocumentStart() {
			_MoveTo(0, false, false);
		}
		public void CaretDocumentEnd() {
			_MoveTo(ContentSize, false, false);
		}
		public void SetFocus() {
			_owner.Focus();
		}
		void _MoveTo(int pos, bool select, bool lineEnd) {
			_lineEnd = lineEnd;
			if (select) _data.MoveSelection(pos);
			else _data.SetCaret(pos);
			_AfterMove(false);
		}
		void _Home(bool select) {
			bool lineEnd = _lineEnd;
			int pos = _data.HomePos(InsPos, ref lineEnd);
			_MoveTo(pos, select, lineEnd);
		}
		void _End(bool select) {
			bool lineEnd = _lineEnd;
			int pos = _data.EndPos(InsPos, ref lineEnd);
			_MoveTo(pos, select, lineEnd);
		}
		/// <summary>
		/// Moves the caret a line up or down, keeping LastX. On the first or last line it stays,
		/// and with runOut and UpDownLeaves the box tells that the caret runs out. True when the
		/// caret changed lines.
		/// </summary>
		bool _LineMove(bool up, bool select, bool runOut) {
			int x, y;
			_CaretXY(out x, out y);
			int top = _yBorder - _vpos;
			if (up ? y <= top : y + LineHeight >= top + _textHeight) {
				if (runOut && _upDownLeaves) {
					if (up && CaretRunOutAtTop != null) CaretRunOutAtTop(_owner, _lastX);
					if (!up && CaretRunOutAtBottom != null) CaretRunOutAtBottom(_owner, _lastX);
				}
				return false;
			}
			int sx, sy;
			int pos = _data.XYToOffset(_lastX, up ? y - 1 : y + LineHeight, out sx, out sy, out _lineEnd);
			if (select) _data.MoveSelection(pos);
			else _data.SetCaret(pos);
			_AfterMove(true);
			return true;
		}
		void _CaretXY(out int x, out int y) {
			bool lineEnd = _lineEnd;
			_data.OffsetToXY(InsPos, ref lineEnd, out x, out y);
		}
		/// <summary>
		/// Scrolls the caret into view and puts it in place; keepX keeps LastX for line moves.
		/// </summary>
		void _AfterMove(bool keepX) {
			int x, y;
			_CaretXY(out x, out y);
			int v = _vpos, bottom = _owner.Height - _yBorder;
			if (y < _yBorder) v -= _yBorder - y;
			else if (y + LineHeight > bottom) v += y + LineHeight - bottom;
			if (v != _vpos) {
				VPos = v;
				_CaretXY(out x, out y);
			}
			if (!keepX) _lastX = x;
			_caret.SetPos(x, y);
			_caret.Show(!_supressCaret && _owner.Focused);
			_owner.Invalidate();
		}
		void _OnSelectionChanged() {
			// Of two coupled boxes only one holds a selection.
			IEditBox other = _mySlave != null ? _mySlave : _myMaster;
			if (Selected && other != null && other.Selected) other.ClearSelection();
			if (SelectionChanged != null) SelectionChanged();
		}
		void _OnPosFormatChanged() {
			if (PosFormatChanged != null) PosFormatChanged();
		}
		#endregion

		#region Size, layout and scrolling
		public int LineHeight {
			get { return _data.LineHeight; }
		}
		public int MaxHeight {
			get { return _maxHeight; }
			set { _maxHeight = value; _Layout(); }
		}
		/// <summary>
		/// With a MaxHeight the text is cut where the box ends, with an ellipsis.
		/// </summary>
		public bool Truncated {
			get { return _truncated; }
			set {
				_truncated = value;
				_data.CreateTruncBmp(value);
				_Layout();
			}
		}
		public int VPos {
			get { return _vpos; }
			set {
				_vpos = Math.Max(0, Math.Min(value, _textHeight + 2 * _yBorder - _owner.Height));
				_Layout();
			}
		}
		public void SetSize(int width, int minHeight) {
			_minHeight = minHeight;
			_owner.Width = width;
			_Layout();
			_AfterMove(true);
		}
		public int TextHeight(int width, int maxHeight) {
			int h = _data.Render(_Bounds(width, maxHeight), 0);
			_data.Render(_Bounds(_width, _maxHeight), _vpos);
			h = Math.Max(h, LineHeight) + 2 * _yBorder;
			return maxHeight > 0 ? Math.Min(h, maxHeight) : h;
		}
		public bool HandleWheel(MouseEventArgs e) {
			bool moved = false;
			for (int n = Math.Max(1, Math.Abs(e.Delta) / 120); n > 0; n--) moved |= _LineMove(e.Delta > 0, false, false);
			return moved;
		}
		Rectangle _Bounds(int width, int maxHeight) {
			int height = _truncated && maxHeight > 0 ? maxHeight - 2 * _yBorder : 0x3fffffff;
			return new Rectangle(_xBorder, _yBorder, Math.Max(1, width - 2 * _xBorder), Math.Max(1, height));
		}
		/// <summary>
		/// Lays the text out for the width of the box; the box grows with the text up to MaxHeight
		/// and tells its new size through ItemSizeChanged.
		/// </summary>
		void _Layout() {
			_width = _owner.Width;
			MDraw.Start();
			_textHeight = Math.Max(_data.Render(_Bounds(_width, _maxHeight), _vpos), LineHeight);
			MDraw.Stop();
			int height = Math.Max(_maxHeight > 0 ? Math.Min(_textHeight + 2 * _yBorder, _maxHeight) : _textHeight + 2 * _yBorder, _minHeight);
			if (height != _height) {
				_height = height;
				_owner.Height = height;
				if (ItemSizeChanged != null) ItemSizeChanged();
			}
			_owner.Invalidate();
		}
		#endregion

		#region Editing
		void _Type(string s) {
			if (ReadOnly) return;
			int start = SelStart, end = SelEnd;
			if (start == end && _overwrite && end < ContentSize && !EditContent.IsPlaceholder(_ContentOf(end, end + 1).Text[0]))
				end = _data.NextChar(end);
			_Replace(start, end, s, _Attrs(_options.FontIndex, s.Length), null, Texts.URType, s);
			Win32MouseCursor.Hide();
			if (s.Length == 1) _AutoCorrect(s[0], InsPos - 1);
		}
		/// <summary>
		/// After a typed space or punctuation mark the word before it goes to the autocorrect list.
		/// </summary>
		void _AutoCorrect(char typed, int sep) {
			if (_autoCorrect == null || !(Char.IsWhiteSpace(typed) || Char.IsPunctuation(typed))) return;
			int s = _data.PrevWord(sep);
			string word = _ContentOf(s, sep).Text;
			foreach (char c in word)
				if (Char.IsWhiteSpace(c) || EditContent.IsPlaceholder(c)) return;
			string repl = word.Length == 0 ? null : _autoCorrect.GetReplacement(word);
			if (repl == null || repl == word) return;
			int caret = InsPos + repl.Length - word.Length;
			_Replace(s, sep, repl, _Attrs(_data.GetRangeCommonFontIndex(s, sep), repl.Length), null, Texts.URAutoCorrect, word);
			SetCaret(caret);
		}
		void _Delete(bool back, bool word) {
			if (ReadOnly) return;
			int s = SelStart, e = SelEnd;
			Texts what = Texts.URDeleteSelection;
			if (s == e) {
				what = word ? Texts.URDeleteWord : Texts.URDelete;
				if (back) s = word ? _data.PrevWord(s) : _data.PrevChar(s);
				else e = word ? _data.NextWord(e) : _data.NextChar(e);
				if (s == e) return;
			}
			_Replace(s, e, "", null, null, what, "");
		}
		void _ToggleFormat(Attr.Bits bit) {
			Attr a = Attr.Default();
			a.font = _options.FontIndex;
			a.Bit(bit, !a.Bit(bit));
			ApplyFormatting(a);
		}
		/// <summary>
		/// Every edit goes through here: UniscribeData raises the undo record, which gets its
		/// display text from what and arg.
		/// </summary>
		int _Replace(int s, int e, string text, Attr[] attrs, InlineObject[] tags, Texts what, string arg) {
			_urWhat = what;
			_urArg = arg;
			int pos = _data.Replace(s, e, text, attrs, tags);
			_Done(pos);
			return pos;
		}
		void _Done(int caret) {
			_dirty = true;
			_Layout();
			_lineEnd = false;
			_data.SetCaret(caret);
			_AfterMove(false);
		}
		void _OnUndoRecord(IUndoRedo urItem) {
			urItem.DisplayText = string.Format(_textProvider.GetText(_urWhat), _urArg);
			if (UndoRedoChanged != null) UndoRedoChanged(urItem);
		}
		EditContent _ContentOf(int s, int e) {
			System.Text.StringBuilder str;
			List<Attr> attrs;
			List<InlineObject> tags;
			_data.GetContentFromTo(s, e, out str, out attrs, out tags);
			return new EditContent(str, attrs, tags, true);
		}
		static Attr[] _Attrs(uint font, int len) {
			Attr[] attrs = Attr.DefaultFormatting(len);
			for (int i = 0; i < len; i++) attrs[i].font = font;
			return attrs;
		}
		#endregion

		#region Clipboard
		public void CopyToClipBoard(bool cut) {
			if (!Selected || cut && ReadOnly) return;
			_clipContent = SelectedContent;
			_clipText = _clipContent.URDisplayText;
			if (_clipText.Length > 0) Clipboard.SetText(_clipText);
			if (cut) _Replace(SelStart, SelEnd, "", null, null, Texts.URCut, "");
		}
		public bool CanPasteFromClipboard {
			get { return !ReadOnly && Clipboard.ContainsText(); }
		}
		public void PasteFromClipBoard(bool purgeSpecialChars) {
			if (!CanPasteFromClipboard) return;
			string text = Clipboard.GetText();
			EditContent c = text == _clipText ? (EditContent)_clipContent.Clone() : new EditContent(text.Replace("\ufffc", ""), null, null, true);
			if (purgeSpecialChars) c = _Purge(c);
			_Replace(SelStart, SelEnd, c.Text, c.Attrs, c.Tags, Texts.URPaste, "");
		}
		static EditContent _Purge(EditContent c) {
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			List<Attr> attrs = new List<Attr>();
			Attr[] a = c.Attrs;
			int[] map = new int[c.Text.Length];
			for (int i = 0; i < c.Text.Length; i++) {
				map[i] = text.Length;
				if (_IsSpecial(c.Text[i])) continue;
				text.Append(c.Text[i]);
				attrs.Add(a[i]);
			}
			List<InlineObject> tags = new List<InlineObject>(c.Tags);
			foreach (InlineObject t in tags) t.Pos = map[t.Pos];
			return new EditContent(text, attrs, tags, true);
		}
		static bool _IsSpecial(char ch) {
			foreach (SpecChar sc in _specChars)
				if (sc.c == ch) return true;
			return false;
		}
		#endregion

		#region Spelling
		public IEditSpellingProvider SpellingProvider {
			set {
				_spelling = value;
				if (value == null) _data.StopSpelling();
				_Hook();
			}
		}
		public bool HasSpellingProvider {
			get { return _spelling != null; }
		}
		public bool AllItemsSpellChecked {
			get { return _data.AllItemsSpellChecked; }
		}
		/// <summary>
		/// Every word goes to the provider again, marks cleared.
		/// </summary>
		public void TriggerSpelling() {
			_data.CollectAllForSpelling(true);
			_data.SendForSpelling(InsPos);
			_owner.Invalidate();
		}
		public void SpellcheckRemainingItems() {
			_data.SendRemainingForSpelling();
		}
		/// <summary>
		/// A provider may answer from another thread; the results are taken on the box's own.
		/// </summary>
		public void ResultsReady(SpellingResult[] results) {
			if (_owner.InvokeRequired) {
				_owner.BeginInvoke(new Action<SpellingResult[]>(ResultsReady), new object[] { results });
				return;
			}
			_data.ProcessSpellingResults(results);
			_owner.Invalidate();
		}
		void _Analyze(SpellingItem[] items) {
			if (items.Length == 0) return;
			IEditSpellingSink sink = (IEditSpellingSink)_owner;
			if (items.Length == 1) _spelling.Analyze(sink, items[0]);
			else _spelling.Analyze(sink, items);
		}
		void _OnSpellingComplete() {
			if (SpellingComplete != null) SpellingComplete(_owner);
		}
		#endregion

		#region Highlights
		public void SetHL(int HLix, HL[] value) {
			bool[] bits = new bool[ContentSize];
			for (int i = 0; i < bits.Length && i < value.Length; i++) bits[i] = value[i] != null;
			_data.AttrStatus(Attr.Bits.Highlight1 + HLix, bits);
			_owner.Invalidate();
		}
		public void ClearHL(int HLix) {
			_data.AttrStatus(Attr.Bits.Highlight1 + HLix, null);
			_owner.Invalidate();
		}
		public void SetSignalHighlightDoubleClick(int HLIndex, bool value) {
			_signalHL[HLIndex] = value;
		}
		/// <summary>
		/// A double-click on a character of a signalling layer is told to the host instead of
		/// selecting the word; the character is the one after the caret position, else before it.
		/// </summary>
		bool _SignalHighlight(int pos) {
			for (int i = 0; i < HLLayers; i++) {
				if (!_signalHL[i]) continue;
				bool[] hl = _data.AttrStatus(Attr.Bits.Highlight1 + i);
				int at = pos < hl.Length && hl[pos] ? pos : pos > 0 && hl[pos - 1] ? pos - 1 : -1;
				if (at < 0) continue;
				if (SignalHighlightDoubleClick != null) SignalHighlightDoubleClick(i, at);
				return true;
			}
			return false;
		}
		#endregion

		#region Coupling
		public void Couple(IEditBox slave) {
			DeCouple();
			_mySlave = slave;
			slave.Master = (IEditBox)_owner;
		}
		public void DeCouple() {
			if (_mySlave != null) _mySlave.Master = null;
			else if (_myMaster != null) _myMaster.DeCouple();
			_mySlave = null;
		}
		#endregion

		#region Keyboard
		public void SwallowKeyboardInput() {
			_swallow = true;
		}
		public void ProcessKeyboardInput() {
			_swallow = false;
		}
		/// <summary>
		/// Between SwallowKeyboardInput and ProcessKeyboardInput the keys meant for this box are
		/// dropped before they reach it.
		/// </summary>
		public bool PreFilterMessage(ref Message m) {
			return _swallow && m.Msg >= (int)WM.WM_KEYDOWN && m.Msg <= (int)WM.WM_CHAR
				&& _owner.IsHandleCreated && m.HWnd == _owner.Handle;
		}
		/// <summary>
		/// KeyPressed sees each key first and may take it; then come the special characters, the
		/// box's own keys and the keys it hands to the host (Tab, grid navigation, insertion
		/// shortcuts). A key not taken here is typed by the WM_CHAR that follows it.
		/// </summary>
		bool _KeyDown(Keys keyData) {
			_keyDone = true;
			KeyEventArgs e = new KeyEventArgs(keyData);
			if (KeyPressed != null) {
				KeyPressed(e);
				if (e.Handled) return true;
			}
			foreach (SpecChar sc in _specChars) {
				if (sc.keys == keyData && (!sc.testOnly || Test)) {
					_Type(sc.c.ToString());
					return true;
				}
			}
			bool shift = e.Shift, ctrl = e.Control;
			switch (e.KeyCode) {
				case Keys.Left:
				case Keys.Right:
					bool next = (e.KeyCode == Keys.Right) != _data.RTL;
					_MoveTo(next ? (ctrl ? _data.NextWord(InsPos) : _data.NextChar(InsPos)) : (ctrl ? _data.PrevWord(InsPos) : _data.PrevChar(InsPos)), shift, false);
					return true;
				case Keys.Up:
				case Keys.Down:
					_LineMove(e.KeyCode == Keys.Up, shift, true);
					return true;
				case Keys.Home:
					if (ctrl) _MoveTo(0, shift, false);
					else _Home(shift);
					return true;
				case Keys.End:
					if (ctrl) _MoveTo(ContentSize, shift, false);
					else _End(shift);
					return true;
				case Keys.Back:
					_Delete(true, ctrl);
					return true;
				case Keys.Delete:
					if (shift) CopyToClipBoard(true);
					else _Delete(false, ctrl);
					return true;
				case Keys.Insert:
					if (shift) PasteFromClipBoard(false);
					else if (ctrl) CopyToClipBoard(false);
					else _overwrite = !_overwrite;
					return true;
				case Keys.Tab:
					if (TabPressed != null) TabPressed(_owner);
					return true;
				case Keys.Enter:
				case Keys.Escape:
				case Keys.PageUp:
				case Keys.PageDown:
					if (GridNavigationKey != null) GridNavigationKey(e);
					return true;
				case Keys.F3:
					if (!shift) break;
					ToggleCase();
					return true;
			}
			if (ctrl && !e.Alt) {
				switch (e.KeyCode) {
					case Keys.A: SelectAllText(); return true;
					case Keys.C: CopyToClipBoard(false); return true;
					case Keys.X: CopyToClipBoard(true); return true;
					case Keys.V: PasteFromClipBoard(shift); return true;
					case Keys.B: _ToggleFormat(Attr.Bits.Bold); return true;
					case Keys.I: _ToggleFormat(Attr.Bits.Italic); return true;
					case Keys.U: _ToggleFormat(Attr.Bits.Underline); return true;
				}
				if (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) {
					if (InsertionShortcut != null) InsertionShortcut(e.KeyCode - Keys.D0);
					return true;
				}
			}
			_keyDone = false;
			return false;
		}
		bool _Char(char c) {
			if (_keyDone) {
				_keyDone = false;
				return true;
			}
			if (c >= ' ') _Type(c.ToString());
			return true;
		}
		#endregion

		#region Mouse
		public void SimulateClick(int xp, int yp) {
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, xp, yp, 0);
			_MouseDown(e);
			_MouseUp(e);
		}
		int _Hit(int x, int y, out bool lineEnd) {
			int sx, sy;
			return _data.XYToOffset(x, y, out sx, out sy, out lineEnd);
		}
		/// <summary>
		/// MouseSBH sees each message first and may take it; sink tells that this box is the
		/// coupled one of a pair.
		/// </summary>
		bool _Mouse(WM msg, MouseEventArgs e) {
			MouseSB.Msg m = msg == WM.WM_MOUSEMOVE ? MouseSB.Msg.Move : msg == WM.WM_LBUTTONUP ? MouseSB.Msg.Up : MouseSB.Msg.Down;
			if (MouseSBH != null && MouseSBH(_owner, ref e, m, _myMaster != null)) return true;
			switch (msg) {
				case WM.WM_LBUTTONDOWN: _MouseDown(e); return true;
				case WM.WM_LBUTTONUP: _MouseUp(e); return true;
				case WM.WM_LBUTTONDBLCLK: _DoubleClick(e); return true;
				default: return _MouseMove(e);
			}
		}
		/// <summary>
		/// A press inside the selection may start a drag; elsewhere it sets the caret, or with
		/// Shift moves the selection's end, and starts selecting by dragging.
		/// </summary>
		void _MouseDown(MouseEventArgs e) {
			_owner.Focus();
			bool lineEnd;
			int pos = _Hit(e.X, e.Y, out lineEnd);
			bool shift = (Control.ModifierKeys & Keys.Shift) != 0;
			if (Selected && !shift && pos > SelStart && pos < SelEnd) {
				_dragPending = true;
				_dragFrom = e.Location;
				return;
			}
			_selecting = true;
			_owner.Capture = true;
			_MoveTo(pos, shift, lineEnd);
		}
		bool _MouseMove(MouseEventArgs e) {
			Size drag = SystemInformation.DragSize;
			if (_dragPending && (Math.Abs(e.X - _dragFrom.X) > drag.Width / 2 || Math.Abs(e.Y - _dragFrom.Y) > drag.Height / 2)) {
				_StartDrag();
			} else if (_selecting) {
				bool lineEnd;
				int pos = _Hit(e.X, e.Y, out lineEnd);
				if (pos != InsPos) _MoveTo(pos, true, lineEnd);
			} else return false;
			return true;
		}
		void _MouseUp(MouseEventArgs e) {
			if (_dragPending) {
				_dragPending = false;
				bool lineEnd;
				int pos = _Hit(e.X, e.Y, out lineEnd);
				_MoveTo(pos, false, lineEnd);
			}
			_selecting = false;
			_owner.Capture = false;
		}
		/// <summary>
		/// Told to the host through MouseDoubleClick; then a signalling highlight is told through
		/// SignalHighlightDoubleClick, or else the word is selected.
		/// </summary>
		void _DoubleClick(MouseEventArgs e) {
			if (!_doubleClickEnabled) {
				_MouseDown(e);
				return;
			}
			if (MouseDoubleClick != null) MouseDoubleClick(_owner, e);
			bool lineEnd;
			int pos = _Hit(e.X, e.Y, out lineEnd);
			if (_SignalHighlight(pos)) return;
			int s = _data.PrevWord(_data.NextChar(pos)), end = _data.NextWord(s);
			string word = _ContentOf(s, end).Text;
			while (end > s && Char.IsWhiteSpace(word[end - s - 1])) end--;
			SetSelection(s, end);
		}
		static MouseEventArgs _MouseArgs(ref Message m) {
			long lp = m.LParam.ToInt64();
			return new MouseEventArgs(MouseButtons.Left, 1, (short)(lp & 0xffff), (short)((lp >> 16) & 0xffff), 0);
		}
		#endregion

		#region Drag and drop
		/// <summary>
		/// Drags the selection out, moving it unless the box is read-only. When it lands outside
		/// this box as a move, it leaves the box.
		/// </summary>
		void _StartDrag() {
			_dragPending = false;
			EditContent c = SelectedContent;
			DataObject data = new DataObject(DataFormats.UnicodeText, c.URDisplayText);
			data.SetData(DragFormat, c);
			_dragSource = true;
			_droppedHere = false;
			DragDropEffects done = _owner.DoDragDrop(data, ReadOnly ? DragDropEffects.Copy : DragDropEffects.Copy | DragDropEffects.Move);
			_dragSource = false;
			if (done == DragDropEffects.Move && !_droppedHere && Selected)
				_Replace(SelStart, SelEnd, "", null, null, Texts.URMove, "");
		}
		DragDropEffects _DropEffect(DragEventArgs e) {
			if (ReadOnly || !e.Data.GetDataPresent(DataFormats.UnicodeText)) return DragDropEffects.None;
			bool copy = (e.KeyState & (int)KeyState.CtrlKey) != 0 || (e.AllowedEffect & DragDropEffects.Move) == 0;
			return copy ? DragDropEffects.Copy : DragDropEffects.Move;
		}
		int _DropPos(DragEventArgs e) {
			Point p = _owner.PointToClient(new Point(e.X, e.Y));
			bool lineEnd;
			return _Hit(p.X, p.Y, out lineEnd);
		}
		public void OnDragEnter(DragEventArgs drgevent) {
			OnDragOver(drgevent);
		}
		/// <summary>
		/// The caret shows where the drop would land.
		/// </summary>
		public void OnDragOver(DragEventArgs drgevent) {
			drgevent.Effect = _DropEffect(drgevent);
			if (drgevent.Effect != DragDropEffects.None) {
				bool lineEnd = false;
				int x, y;
				_data.OffsetToXY(_DropPos(drgevent), ref lineEnd, out x, out y);
				_caret.SetPos(x, y);
				_caret.Show();
			}
			if (DragOverH != null) DragOverH(_owner, drgevent, _myMaster != null);
		}
		public void OnDragLeave(EventArgs e) {
			_AfterMove(true);
		}
		/// <summary>
		/// Inserts the dropped content and selects it; from this box itself a move takes the
		/// selection away first (two undo records).
		/// </summary>
		public void OnDragDrop(DragEventArgs drgevent) {
			drgevent.Effect = _DropEffect(drgevent);
			if (DragDropH != null) DragDropH(_owner, drgevent, _myMaster != null);
			if (drgevent.Effect == DragDropEffects.None) return;
			int pos = _DropPos(drgevent);
			EditContent c = drgevent.Data.GetData(DragFormat) as EditContent;
			c = c != null ? (EditContent)c.Clone() : new EditContent(((string)drgevent.Data.GetData(DataFormats.UnicodeText)).Replace("\ufffc", ""), null, null, true);
			Texts what = Texts.URDrop;
			if (_dragSource) {
				if (pos >= SelStart && pos <= SelEnd) {
					_AfterMove(true);
					return;
				}
				_droppedHere = true;
				what = Texts.URMove;
				if (drgevent.Effect == DragDropEffects.Move) {
					int s = SelStart, len = SelEnd - SelStart;
					_Replace(s, SelEnd, "", null, null, what, "");
					if (pos > s) pos -= len;
				}
			}
			int end = _Replace(pos, pos, c.Text, c.Attrs, c.Tags, what, "");
			SetSelection(pos, end);
		}
		#endregion

		#region Focus, messages, painting
		public void OnGotFocus(EventArgs e) {
			_caret.Create(_owner.Handle, LineHeight);
			_AfterMove(true);
		}
		public void OnLostFocus(EventArgs e) {
			_caret.Kill();
			_selecting = false;
		}
		/// <summary>
		/// Takes the keyboard and mouse messages the box handles itself; true keeps them from the
		/// RichTextBox underneath.
		/// </summary>
		public bool WndProc(ref Message m) {
			WM msg = (WM)m.Msg;
			if (msg >= WM.WM_MOUSEFIRST && msg <= WM.WM_MOUSELAST) Win32MouseCursor.Show(msg);
			switch (msg) {
				case WM.WM_KEYDOWN:
					return _KeyDown((Keys)(int)m.WParam.ToInt64() | Control.ModifierKeys);
				case WM.WM_CHAR:
					return _Char((char)m.WParam.ToInt64());
				case WM.WM_LBUTTONDOWN:
				case WM.WM_LBUTTONUP:
				case WM.WM_LBUTTONDBLCLK:
				case WM.WM_MOUSEMOVE:
					return _Mouse(msg, _MouseArgs(ref m));
				case WM.WM_MOUSEWHEEL:
					HandleWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, (short)((m.WParam.ToInt64() >> 16) & 0xffff)));
					return true;
			}
			return false;
		}
		/// <summary>
		/// Fills the background with the BGColor (the control's BackColor where that is
		/// transparent) and draws the laid-out text over it, inside the borders.
		/// </summary>
		public void OnPaint(PaintEventArgs e) {
			MPaint.Start();
			Color bg = _options.GetColor(_options.BGColor);
			Rectangle client = _owner.ClientRectangle;
			using (SolidBrush brush = new SolidBrush(bg.A == 0 ? _owner.BackColor : bg))
				e.Graphics.FillRectangle(brush, client);
			_data.UniscribeTextOut(e.Graphics, _xBorder, _yBorder, Rectangle.Inflate(client, -_xBorder, -_yBorder));
			MPaint.Stop();
		}
		public void Dispose(bool disposing) {
			DeCouple();
			Application.RemoveMessageFilter((IMessageFilter)_owner);
			_caret.Dispose();
			_data.Dispose();
		}
		#endregion

		/// <summary>
		/// One font per format (index = Attr.font); with a graphics provider eight more for CJK
		/// items follow.
		/// </summary>
		UniscribeFont[] _CreateFonts() {
			UniscribeFont[] fonts = new UniscribeFont[_graphics != null ? 16 : 8];
			for (uint i = 0; i < fonts.Length; i++)
				fonts[i] = new UniscribeFont(_graphics != null ? _graphics.GetDisplayFont(i % 8, i >= 8) : new Font(_owner.Font, (FontStyle)i));
			return fonts;
		}
		void _Hook() {
			_data.RaisePosFormatChanged = _OnPosFormatChanged;
			_data.RaiseSelectionChanged = _OnSelectionChanged;
			_data.RaiseUndoRedoChanged = _OnUndoRecord;
			_data.RaiseSpellingComplete = _OnSpellingComplete;
			_data.AnalyzeSpelling = _spelling != null ? _Analyze : (UniscribeData.AnalyzeSpellingDelegate)null;
			_data.CreateTruncBmp(_truncated);
		}
	}
}
