/*
 * A borderless RichTextBox that hands every IEditBox and IEditBoxTest call to an EditBoxCore,
 * which does the editing, layout and painting itself. The constructor registers the box as an
 * application message filter, sets user painting and only then creates the core. Events use
 * add/remove accessors, so handlers are stored and raised by the core. WndProc and the paint, drag
 * and focus overrides also go to the core. The core casts this box to IEditBox, IEditSpellingSink
 * and IMessageFilter, so those interfaces must stay on this class.
 */
using System;
using Bridarix.EditBox;

namespace Bridarix.EditBox {

	internal class EditBoxR:  System.Windows.Forms.RichTextBox, System.Windows.Forms.IMessageFilter, IEditBoxTest {
		
		public EditBoxR() {
			// From here on PreFilterMessage sees every message of the thread, but it drops nothing
			// until SwallowKeyboardInput. The core's Dispose removes the filter again.
			System.Windows.Forms.Application.AddMessageFilter (this);
			BorderStyle = System.Windows.Forms.BorderStyle.None;
			// The core's OnPaint fills the whole client area and draws the text, so background
			// erasing is skipped and drawing is double buffered.
			SetStyle (System.Windows.Forms.ControlStyles.UserPaint|System.Windows.Forms.ControlStyles.AllPaintingInWmPaint|System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer,true);
			// The core's constructor sets AcceptsTab and AllowDrop, follows width changes through
			// SizeChanged and lays out the empty text. The null checks in WndProc and BackColor
			// cover calls that arrive while _core is still null.
			_core = new EditBoxCore(this);
		}
		/// <summary>
		/// our artificial brain
		/// </summary>
		EditBoxCore _core; 
		
		#region EDITBOXINTERFACE
		public bool Test {
			get {
				return _core.Test;
			}
			set {
				_core.Test = value;
			}
		}
		/// <summary>
		/// The setter clamps to 0..TextHeight+2*YBorder-Height and lays out again. For example,
		/// text 100 high, border 2 and box 50 high give a maximum of 54.
		/// </summary>
		public int VPos {
			get {
				return _core.VPos;
			}
			set {
				_core.VPos = value;
			}
		}
		public EditBoxOptions Options
		{
			get {return _core.Options;}
		}
		/// <summary>
		/// Found by reflection on EditBoxOptions; a name that is unknown or not a bool property
		/// throws ArgumentException.
		/// </summary>
		public void SetOption(string name,bool value) {
			_core.SetOption(name,value);
		}
		/// <summary>
		/// Null brings back the default text provider.
		/// </summary>
		public ITextProvider TextProvider
		{
			set {
				_core.TextProvider=value;
			}
		}
        public IAppearanceOptions AppearanceOptions {
            set {
                _core.AppearanceOptions = value;
            }
        }
        /// <summary>
        /// Fonts are rebuilt (16 with a provider, 8 without) and the text is analysed and laid out
        /// again.
        /// </summary>
        public IGraphicsProvider GraphicsProvider {
            set {
                _core.GraphicsProvider = value;
            }
            
        }
		public event ItemSizeChangedHandler ItemSizeChanged {
			add {_core.ItemSizeChanged+=value;}
			remove {_core.ItemSizeChanged-=value;}
		}
		public event KeyPressedHandler KeyPressed {
			add {_core.KeyPressed+=value;}
			remove {_core.KeyPressed-=value;}
		}
		public event MouseDoubleClickHandler MouseDoubleClick {
			add {_core.MouseDoubleClick+=value;}
			remove {_core.MouseDoubleClick-=value;}
		}
		/// <summary>
		/// Raised only with UpDownLeaves set, for an Up key on the first line; the argument is
		/// LastX.
		/// </summary>
		public event CaretRunOutAtTopHandler CaretRunOutAtTop {
			add {_core.CaretRunOutAtTop+=value;}
			remove {_core.CaretRunOutAtTop-=value;}
		}
		public event CaretRunOutAtBottomHandler CaretRunOutAtBottom 
		{
			add {_core.CaretRunOutAtBottom+=value;}
			remove {_core.CaretRunOutAtBottom-=value;}
		}
		public event TabPressedHandler TabPressed {
			add {_core.TabPressed+=value;}
			remove {_core.TabPressed-=value;}
		}
		/// <summary>
		/// Ctrl+0 to Ctrl+9 send the numbers 0 to 9.
		/// </summary>
		public event InsertionShortcutPressedHandler InsertionShortcut
		{
			add {_core.InsertionShortcut+=value;}
			remove {_core.InsertionShortcut-=value;}
		}
		/// <summary>
		/// Raised for Enter, Escape, PageUp and PageDown; the box does nothing else with these
		/// keys.
		/// </summary>
		public event GridNavigationKeyHandler GridNavigationKey {
			add {_core.GridNavigationKey+=value;}
			remove {_core.GridNavigationKey-=value;}
		}
		/// <summary>
		/// A handler that returns true takes the mouse message before the core acts on it; sink is
		/// true when this box has a master.
		/// </summary>
		public event MouseSB.Handler MouseSBH
		{
			add{_core.MouseSBH+=value;}
			remove {_core.MouseSBH-=value;}
		}
		public event MouseSB.DragDropHandler DragDropH
		{
			add {_core.DragDropH+=value;}
			remove {_core.DragDropH-=value;}
		}
		public event MouseSB.DragOverHandler DragOverH
		{
			add {_core.DragOverH+=value;}
			remove {_core.DragOverH-=value;}
		}
		public event FormatDisplayHandler PosFormatChanged
		{
			add {_core.PosFormatChanged+=value;}
			remove {_core.PosFormatChanged-=value;}
		}
		public event SelectionChangedHandler SelectionChanged
		{
			add {_core.SelectionChanged+=value;}
			remove {_core.SelectionChanged-=value;}
		}
		/// <summary>
		/// Raised for each new undo record, whose DisplayText comes from TextProvider.
		/// </summary>
		public event UndoRedoNotifier UndoRedoChanged
		{
			add {_core.UndoRedoChanged+=value;}
			remove {_core.UndoRedoChanged-=value;}
		}
		public event SignalHighlightDoubleClickHandler SignalHighlightDoubleClick
		{
			add {_core.SignalHighlightDoubleClick+=value;}
			remove {_core.SignalHighlightDoubleClick-=value;}
		}

		public event SpellingCompleteDelegate SpellingComplete
		{
			add {_core.SpellingComplete+=value;}
			remove {_core.SpellingComplete-=value;}
		}

		public void SetFocus() {
			_core.SetFocus();
		}
		/// <summary>
		/// The height then follows the text, between minHeight and MaxHeight.
		/// </summary>
		public void SetSize(int width,int minHeight) {
			_core.SetSize(width,minHeight);
		}
		public int LineHeight {
			get { return _core.LineHeight; }
		}
		public int MaxHeight {
			get { return _core.MaxHeight; }
			set { _core.MaxHeight = value; }
		}
		/// <summary>
		/// Measures by rendering at the given width, then renders again at the current width. Text
		/// 30 high with border 2 gives 34; with maxHeight 30 it gives 30.
		/// </summary>
		public int TextHeight(int width,int maxHeight){
			return _core.TextHeight(width,maxHeight);
		}
		/// <summary>
		/// Moves one line per 120 units of delta, and at least one line.
		/// </summary>
		public bool HandleWheel (System.Windows.Forms.MouseEventArgs e)
		{
			return _core.HandleWheel(e);
		}
		/// <summary>
		/// Runs the core's mouse down and up at that point without MouseSBH.
		/// </summary>
		public void SimulateClick(int xp,int yp) 
		{
			_core.SimulateClick(xp,yp);
		}
		public EditBoxColors BGColor
		{
			get {return _core.BGColor;}
			set {_core.BGColor = value;}
		}
		public bool SupressCaret 
		{
			set { _core.SupressCaret = value; }
		}
		public int YBorder {
			get { return _core.YBorder; }
			set { _core.YBorder = value; }
		}
		public int XBorder {
			get { return _core.XBorder; }
			set { _core.XBorder = value; }
		}
		public bool DoubleClickEnabled
		{
			get { return _core.DoubleClickEnabled; }
			set { _core.DoubleClickEnabled = value; }
		}
		/// <summary>
		/// Until ProcessKeyboardInput, PreFilterMessage returns true for WM_KEYDOWN to WM_CHAR
		/// messages sent to this box's handle.
		/// </summary>
		public void SwallowKeyboardInput () 
		{
			_core.SwallowKeyboardInput();
		}
		public void ProcessKeyboardInput() 
		{
			_core.ProcessKeyboardInput();
		}
		public bool PreFilterMessage(ref System.Windows.Forms.Message m) 
		{
			return _core.PreFilterMessage(ref m);
		}
		/// <summary>
		/// The selected EditContent is also kept in a static field, so pasting the same text into
		/// any box brings back its tags and formats.
		/// </summary>
		public void CopyToClipBoard (bool cut)
		{
			_core.CopyToClipBoard (cut);
		}
		public bool CanPasteFromClipboard	{ 
			get { return _core.CanPasteFromClipboard; }
		}
		/// <summary>
		/// Purging removes the key-typed special characters and moves tag positions to match.
		/// </summary>
		public void PasteFromClipBoard(bool purgeSpecialChars)
		{
			_core.PasteFromClipBoard(purgeSpecialChars);
		}
		public bool ReadOnly
		{
			get {return _core.ReadOnly;}
			set {_core.ReadOnly = value;}
		}
		public bool Selected
		{
			get {return _core.Selected;}
		}
		/// <summary>
		/// Does nothing in ReadOnly mode; the new text takes the common font index of the replaced
		/// range.
		/// </summary>
		public void Replace(int start,int end,string s)
		{
			_core.Replace(start,end,s);
		}
		public void Replace (int start,int end,EditContent toInsert) {
			_core.Replace(start,end,toInsert);
		}
		/// <summary>
		/// Only the bold, italic and underline bits (mask 7) are compared. Without a selection they
		/// become the typing format and the result is false.
		/// </summary>
		public bool ApplyFormatting(Uniscribe.Attr newAttr) {
			return _core.ApplyFormatting(newAttr);
		}
		public int SelStart {
			get { return _core.SelStart;}
		}
		public int SelEnd {
			get { return _core.SelEnd;}
		}
		public int InsPos {
			get { return _core.InsPos;}
		} 
		public int SegmentPos (int pos) 
		{
			return _core.SegmentPos(pos);
		}
		public int SegmentPos(int pos,out int tagNumToPos) 
		{
			return _core.SegmentPos(pos,out tagNumToPos);
		}
		public void ToggleCase() {
			_core.ToggleCase();
		}
		public int ContentSize {
			get {
				return _core.ContentSize;
			}
		}
		public EditContent Content {
			get {
				return _core.Content;
			}
		}
		public EditContent SelectedContent {
			get {
				return _core.SelectedContent;
			}
		}
		/// <summary>
		/// The content is cloned; its spelling marks are cleared unless includesSpellingFlags is
		/// set. Dirty, VPos and LineEnd are reset.
		/// </summary>
		public void SetContent(EditContent content,bool RTL,bool includesSpellingFlags) 
		{
			_core.SetContent(content,RTL,includesSpellingFlags);
		}
		public void SetContent(EditContent content,bool RTL) 
		{
			_core.SetContent (content,RTL);
		}
		public bool Dirty {
			get { return _core.Dirty; }
			set { _core.Dirty = value; }
		}
		public void SetSelection(int start,int end) {
			_core.SetSelection(start,end);
		}
		public void ClearSelection() {
			_core.ClearSelection();
		}
		public void SelectAllText() {
			_core.SelectAllText();
		}
		public bool Truncated {
			get { return _core.Truncated;}
			set { _core.Truncated = value;}
		}
		public void SetCaret (int pos) {
			_core.SetCaret(pos);
		}
		public bool UpDownLeaves
		{
			get {return _core.UpDownLeaves;}
			set { _core.UpDownLeaves = value;}
		}
		/// <summary>
		/// Set by the master's Couple. Of two coupled boxes, a new selection in one clears the
		/// selection in the other.
		/// </summary>
		public IEditBox Master {
			set {
				_core._myMaster = value;
			}
		}
		/// <summary>
		/// Any earlier coupling is undone first.
		/// </summary>
		public void Couple(IEditBox slave) 
		{
			_core.Couple(slave);
		}
		/// <summary>
		/// Called on a slave, this asks its master to decouple, and that clears both links.
		/// </summary>
		public void DeCouple() 
		{
			_core.DeCouple();
		}
		public RentaZo.Common.Doc.IAutoCorrectEnvironment AutoCorrectEnvironment
		{
			set {_core.AutoCorrectEnvironment = value;}
		}	
		public void TriggerSpelling() {
			_core.TriggerSpelling();
		}
		public bool HasSpellingProvider {
			get {return _core.HasSpellingProvider; }
		}
		public void SpellcheckRemainingItems() {
			_core.SpellcheckRemainingItems();
		}
		public bool AllItemsSpellChecked {
			get {return _core.AllItemsSpellChecked; }
		}
		/// <summary>
		/// HLIndex indexes four layers (0 to 3).
		/// </summary>
		public void SetSignalHighlightDoubleClick(int HLIndex,bool value) 
		{
			_core.SetSignalHighlightDoubleClick(HLIndex,value);
		}
		public void ClearHL(int HLix) {
			_core.ClearHL(HLix);
		}
		/// <summary>
		/// Non-null entries set highlight bits; entries beyond ContentSize are ignored.
		/// </summary>
		public void SetHL(int HLix,HL[] value) {
			_core.SetHL(HLix,value);
		}
		public void MarkFormattingChange()
		{
			_core.MarkFormattingChange();
		}
		public void Undo(IUndoRedo urItem)
		{
			_core.Undo(urItem);
		}
		/// <summary>
		/// With reverse set the items run from the last one; the caret goes where the last applied
		/// item puts it.
		/// </summary>
		public void Undo(System.Collections.Generic.List<IUndoRedo> urItems, bool reverse)
		{
			_core.Undo(urItems,reverse);
		}
		public void Redo(IUndoRedo urItem)
		{
			_core.Redo(urItem);
		}
		public void Redo(System.Collections.Generic.List<IUndoRedo> urItems, bool reverse)
		{
			_core.Redo(urItems,reverse);
		}
		public bool Overwrite 
		{
			get {return _core.Overwrite;}
			set {_core.Overwrite = value;}
		}
		public System.Drawing.Rectangle SelectionRectangle()
		{
			return _core.SelectionRectangle();
		}
		/// <summary>
		/// When called from another thread, the call is posted to the box's thread with
		/// BeginInvoke.
		/// </summary>
		public void ResultsReady(SpellingResult[] results)
		{
			_core.ResultsReady(results);
		}

		public IEditSpellingProvider SpellingProvider 
		{
			set {_core.SpellingProvider = value;}
		}
		#endregion
		#region TESTBOXINTERFACE

		/// <summary>
		/// A Meter records times only when TEST_MODE is defined.
		/// </summary>
		public Meter MDraw 
		{
			get { return _core.MDraw; }
			set { _core.MDraw = value; }
		}
		public Meter MPaint 
		{
			get { return _core.MPaint; }
			set { _core.MPaint=value; }
		}
		public Meter MAnalyse
		{
			get { return _core.MAnalyse; }
			set { _core.MAnalyse = value;}
		}
		public void CaretNextChar() {
			_core.CaretNextChar();
		}
		public void CaretPrevChar () {
			_core.CaretPrevChar ();
		}
		public void CaretNextWord () {
			_core.CaretNextWord ();
		}
		public void CaretPrevWord () {
			_core.CaretPrevWord ();
		}
		public void CaretLineDown() {
			_core.CaretLineDown();
		}
		public void CaretLineUp () {
			_core.CaretLineUp();
		}
		public void CaretLineStart () {
			_core.CaretLineStart();
		}
		public void CaretLineEnd () {
			_core.CaretLineEnd ();
		}
		public void CaretDocumentStart () {
			_core.CaretDocumentStart ();
		}
		public void CaretDocumentEnd () {
			_core.CaretDocumentEnd ();
		}
		public void SetRangeCurly (int s, int e, bool curly) {
			_core.SetRangeCurly (s,e,curly);
		}
		public void InsertTag (string name, EbTag.OpeningType open) {
			_core.InsertTag (name,open);
		}
		public bool LineEnd {
			get {return _core.LineEnd;}
		}
		public int LastX { 
			get {return _core.LastX;}
		}
		#endregion
		#region HOOKS_AND_OVERRIDES
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// The core returns true for the keyboard, mouse and wheel messages it handles, so the
			// RichTextBox never edits the text itself.
			if (_core != null && _core.WndProc(ref m))
				return;
			base.WndProc(ref m);
			// Mono's TextBoxBase paints itself in WM_PAINT and never raises OnPaint: draw after it.
			if (m.Msg == (int)WM.WM_PAINT && Type.GetType("Mono.Runtime") != null)
				using (System.Drawing.Graphics g = CreateGraphics()) OnPaint(new System.Windows.Forms.PaintEventArgs(g, ClientRectangle));
		}
		protected override System.Windows.Forms.Cursor DefaultCursor 
		{
			// Always the I-beam.
			get {return _core.DefaultCursor; }
		}
		private bool _disposed = false;
		/// <summary>
		/// The core's Dispose decouples, removes the message filter and disposes the caret and text
		/// data.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// this void can be called by the destructor as well. Once.
			if (_disposed)
				return;
			if (disposing) {
				// if the destructor has called this function no need to do anything.
				_core.Dispose(disposing);
				GC.SuppressFinalize(this);
			}
			base.Dispose(disposing);
			_disposed = true;
		}
		/// <summary>
		/// sets the back color of the control and passes it to the core as well
		/// </summary>
		public override System.Drawing.Color BackColor {
			// The core paints with this color where the BGColor color is fully transparent.
			set {
				base.BackColor = value;
				if (_core != null)
					_core.BackColor = value;
			}
		}
		


		/// <summary>
		/// Base painting is not called; the core draws everything.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) 
		{
			_core.OnPaint(e);
		}
		protected override void OnDragLeave (System.EventArgs e) 
		{
			_core.OnDragLeave(e);
		}
		protected override void OnDragEnter (System.Windows.Forms.DragEventArgs drgevent) {
			_core.OnDragEnter(drgevent);
		}

		protected override void OnDragOver (System.Windows.Forms.DragEventArgs drgevent) {
			_core.OnDragOver(drgevent);
		}

		/// <summary>
		/// In the core, a drop inside this box's own selection does nothing.
		/// </summary>
		protected override void OnDragDrop (System.Windows.Forms.DragEventArgs drgevent) {
			_core.OnDragDrop(drgevent);
		}

		/// <summary>
		/// The caret is created with the current LineHeight; OnLostFocus destroys it and ends mouse
		/// selection.
		/// </summary>
		protected override void OnGotFocus (System.EventArgs e) {
			_core.OnGotFocus(e);
		}

		protected override void OnLostFocus (System.EventArgs e) {
			_core.OnLostFocus(e);
		}
		#endregion

	}

}
