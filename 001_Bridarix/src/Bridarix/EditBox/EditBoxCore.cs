using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using RentaZo.Common.Doc;
using RentaZo.Common;
using Uniscribe;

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

}
