/*
 * Drives the edit box through its test interface and through real keys and clicks sent by
 * EditBoxHost to a box on a form. The first test needs no form: it converts a Segment to
 * EditContent and back, maps positions between the two, builds highlight arrays and cycles letter
 * case. Every other test opens an EditBoxHost in a using block, loads text with SetContent, then
 * checks Content, the caret, the selection and the events raised after each step. In content form
 * each tag takes one U+FFFC character, so content indices after a tag run one ahead of segment
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bridarix.EditBox;
using RentaZo.Common;
using RentaZo.Common.Doc;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The edit box (001), one test per job of its issue: a program's calls, and keys and clicks
	/// through xdotool, on a box in a real form (tests/run runs them inside xvfb-run).
	/// </summary>
	[Collection("EditBox")]
	public class EditBoxTests
	{
		/// <summary>
		/// Builds the shared 15-character segment: an open tag "b" at 6, a SegmentPart at 15, and
		/// bold over "Hello", italics over "big" and underline over "world". In content form the
		/// tag adds one character, so "big" sits at 7–9 and "world" at 11–15.
		/// </summary>
		static Segment sample()
		{
			Segment s = new Segment();
			s.Text = "Hello big world";
			s.AddTag(new ITag { Name = "b", Type = ITagType.Open, pos = 6 });
			s.AddTag(new SegmentPart { pos = 15 });
			s.CharFormats = new CharFormat[] { format(0, 5, CharFormatType.Bold), format(6, 3, CharFormatType.Italics), format(10, 5, CharFormatType.Underline) };
			return s;
		}

		/// <summary>
		/// Builds one CharFormat run covering length characters from start, counted in segment text
		/// positions.
		/// </summary>
		static CharFormat format(int start, int length, CharFormatType type)
		{
			CharFormat cf = new CharFormat();
			cf.Start = start;
			cf.Length = length;
			cf.FormatType = type;
			return cf;
		}

		/// <summary>
		/// Returns itself as its creator object and reports "term base" as GetText2, which the
		/// highlight array exposes as the slot's Text.
		/// </summary>
		class Creator : IHighLightCreator, IHighLightCreatorObject
		{
			public IHighLightCreatorObject GetCreatorObject() { return this; }
			public Segment GetText2 { get { return new Segment { Text = "term base" }; } }
		}

		/// <summary>
		/// Behaves like Creator under another type name, so filtering by the name "Creator" can be
		/// seen to drop it.
		/// </summary>
		class OtherCreator : Creator { }

		[Fact]
		public void SegmentConvertsToContentAndBack()
		{
			Segment s = sample();
			// The RTL run lies over "big" and the spelling error over "world"; in content they
			// show as fRTL at index 7 and curly at index 11, one past their segment starts.
			s.RTLIndication = Segment.RTLIndicationOptions.Enforce;
			s.RightToLeftRuns = new RightToLeftRun[] { new RightToLeftRun(6, 3) };
			s.SpellingErrors = new SpellingErrorInText[] { new SpellingErrorInText(10, 5) };

			EditContent c = SegmentConverter.Segment2Content(s);
			// The open tag becomes U+FFFC at content index 6 and shows as "<b>" in the display
			// text; the SegmentPart at 15 adds no character.
			Assert.Equal("Hello \ufffcbig world", c.Text);
			Assert.Equal("Hello <b>big world", c.URDisplayText);
			// Indices are content indices: 0 is in "Hello", 7 in "big", 11 in "world"; 5 and 10
			// are spaces and carry none of these marks.
			Assert.True(c.Attrs[0].bold && c.Attrs[7].italic && c.Attrs[7].fRTL && c.Attrs[11].underline && c.Attrs[11].curly);
			Assert.False(c.Attrs[5].bold || c.Attrs[5].fRTL || c.Attrs[10].curly);

			// Converting back must restore the text, each tag's position and type, and the three
			// run arrays, all compared by value.
			Segment back = SegmentConverter.Content2Segment(c);
			Assert.Equal(s.Text, back.Text);
			Assert.Equal(new int[] { 6, 15 }, back.Tags.Select(tag => tag.pos));
			Assert.Equal("b", ((ITag)back.Tags[0]).Name);
			Assert.IsType<SegmentPart>(back.Tags[1]);
			Assert.Equal(s.CharFormats, back.CharFormats);
			Assert.Equal(s.RightToLeftRuns, back.RightToLeftRuns);
			Assert.Equal(s.SpellingErrors, back.SpellingErrors);
			Assert.Equal(c.Text, SegmentConverter.Segment2Content(back).Text);
			// Converting leaves the content's own tags where they stand.
			Segment two = sample();
			// A close tag at 9 gives the content a second tag character; Content2Segment is called
			// only to check that it leaves c2 untouched.
			two.AddTag(new ITag { Name = "b", Type = ITagType.Close, pos = 9 });
			EditContent c2 = SegmentConverter.Segment2Content(two);
			SegmentConverter.Content2Segment(c2);
			Assert.Equal("Hello <b>big</b> world", c2.URDisplayText);

			// Content and segment positions: the tag stands at 6, before "big".
			Assert.Equal(6, SegmentConverter.ContentPos2TextPos(c, 7));
			// With the flag true, selection start for segment position 6 lands before the tag
			// character (6); with false, after it (7).
			Assert.Equal(6, SegmentConverter.SegmentPos2SelStart(s, 6, true));
			Assert.Equal(7, SegmentConverter.SegmentPos2SelStart(s, 6, false));
			Assert.Equal(7, SegmentConverter.SegmentPos2SelEnd(s, 6, true));

			// Highlights of the listed creators only, one slot per character and tag.
			s.HighLights = new HighLight[] { new HighLight(0, 2, new Creator()), new HighLight(10, 2, new OtherCreator()) };
			// Only highlights whose creator type name is listed are kept, so the one at 10 is
			// dropped. The array has 15 + 2 = 17 slots; the kept highlight spans 0–1, so slot 1
			// holds its text and slot 2 is already empty.
			HL[] hl = SegmentConverter.GetHLArray(s, new List<string> { "Creator" });
			Assert.Equal(s.Text.Length + s.Tags.Count, hl.Length);
			Assert.Equal("term base", hl[1].Text);
			Assert.Null(hl[2]);
			Assert.Null(hl[11]);

			// Case cycles lower, first capital, word capitals, all capitals.
			EditContent t = EditBoxHost.Text("hello world");
			// Word starts are marked at 0 and 6, the first letters of "hello" and "world"; each
			// Toggle returns new content, and the fourth step comes back to all lower case.
			bool[] stops = { true, false, false, false, false, false, true, false, false, false, false };
			List<string> seen = new List<string>();
			for (int i = 0; i < 4; i++)
			{
				t = new Case(t, stops).Toggle();
				seen.Add(t.Text);
			}
			Assert.Equal(new string[] { "Hello world", "Hello World", "HELLO WORLD", "hello world" }, seen);
			// A single word with one stop takes the first-capital step on its first toggle.
			Assert.Equal("Word", new Case(EditBoxHost.Text("word"), new bool[] { true, false, false, false }).Toggle().Text);
		}

		[Fact]
		public void ContentGoesInAndComesOut()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest box = h.Box;
				// SetContent with false leaves the box clean; ContentSize 16 counts the 15 letters
				// plus the tag character.
				box.SetContent(SegmentConverter.Segment2Content(sample()), false);
				Assert.False(box.Dirty);
				Assert.Equal(16, box.ContentSize);
				EditContent c = box.Content;
				Assert.Equal("Hello \ufffcbig world", c.Text);
				// The segment's tag comes back as an EbTag inline object named "b" at content
				// index 6.
				Assert.Equal("b", ((EbTag)c.Tags.Single()).Name);
				Assert.Equal(6, c.Tags[0].Pos);
				// Index 4 is in bold "Hello", 8 in italic "big"; 5 is the space.
				Assert.True(c.Attrs[4].bold && c.Attrs[8].italic);
				Assert.False(c.Attrs[5].bold);

				// The selection 4–8 covers "o ", the tag and "b"; the tag's position is rebased to
				// 2 within the selected content.
				box.SetSelection(4, 8);
				Assert.Equal("o \ufffcb", box.SelectedContent.Text);
				Assert.Equal(2, box.SelectedContent.Tags[0].Pos);
				int tags;
				// Content index 11 maps to segment position 10, and tags reports the one tag
				// character passed on the way.
				Assert.Equal(10, box.SegmentPos(11, out tags));
				Assert.Equal(1, tags);

				// The replacement takes over the bold of the replaced range; the caret goes to its
				// end at 5, the selection clears and the box turns dirty.
				box.Replace(0, 5, "Howdy");
				Assert.Equal("Howdy \ufffcbig world", box.Content.Text);
				Assert.True(box.Content.Attrs[0].bold);
				Assert.Equal(5, box.InsPos);
				Assert.False(box.Selected);
				Assert.True(box.Dirty);

				// Inserting at the end (16) content "!x" whose tag sits at 1 puts that tag at 17.
				// The inserted range is selected: 16 up to 16 + 2 letters + 1 tag = 19.
				box.Replace(16, 16, new EditContent("!x", null, new Uniscribe.InlineObject[] { new EbTag(new ITag { Name = "i", pos = 1 }) }, false));
				Assert.Equal("Howdy \ufffcbig world!\ufffcx", box.Content.Text);
				Assert.Equal(new int[] { 6, 17 }, box.Content.Tags.Select(t => t.Pos));
				Assert.Equal(16, box.SelStart);
				Assert.Equal(19, box.SelEnd);
			}
		}

		[Fact]
		public void KeysTypeAndDeleteUnlessReadOnly()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest box = h.Box;
				box.SetContent(EditBoxHost.Text("one two"), false);
				// Clicking 30 pixels past the end of "one two" puts the caret at the end, 7.
				h.Click(h.XOf(7) + 30, h.LineY(0));
				Assert.Equal(7, box.InsPos);
				h.Type(" three");
				Assert.Equal("one two three", box.Content.Text);
				h.Keys("BackSpace");
				Assert.Equal("one two thre", box.Content.Text);
				// ctrl+BackSpace removes the word before the caret, "thre", and keeps the space
				// before it.
				h.Keys("ctrl+BackSpace");
				Assert.Equal("one two ", box.Content.Text);
				// Home then Delete removes the "o"; ctrl+Delete then removes "ne " up to the next
				// word.
				h.Keys("Home Delete");
				Assert.Equal("ne two ", box.Content.Text);
				h.Keys("ctrl+Delete");
				Assert.Equal("two ", box.Content.Text);
				// Typing over the selection 1–3 ("wo") replaces it, leaving "t", "a" and the
				// trailing space.
				box.SetSelection(1, 3);
				h.Type("a");
				Assert.Equal("ta ", box.Content.Text);

				// Insert switches to overwrite, so "TWO" replaces the three characters "ta " one
				// by one.
				h.Keys("Home Insert");
				Assert.True(box.Overwrite);
				h.Type("TWO");
				Assert.Equal("TWO", box.Content.Text);

				// Read-only blocks typed letters, BackSpace, cut and the Replace call alike.
				box.ReadOnly = true;
				h.Type("x");
				h.Keys("BackSpace ctrl+x");
				box.Replace(0, 1, "z");
				Assert.Equal("TWO", box.Content.Text);
			}
		}

		[Fact]
		public void CaretAndSelectionFollowKeysMouseAndCalls()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest box = h.Box;
				box.SetContent(EditBoxHost.Text("alpha beta gamma"), false);
				int y = h.LineY(0);
				// Clicking just inside character 6 puts the caret before "beta".
				h.Click(h.XOf(6) + 1, y);
				Assert.Equal(6, box.InsPos);
				h.Keys("Right Right");
				Assert.Equal(8, box.InsPos);
				// ctrl+Right moves from 8 to 11, the start of "gamma"; two ctrl+Left steps then
				// pass 6 and reach 0.
				h.Keys("ctrl+Right");
				Assert.Equal(11, box.InsPos);
				h.Keys("ctrl+Left ctrl+Left");
				Assert.Equal(0, box.InsPos);
				h.Keys("End");
				Assert.Equal(16, box.InsPos);
				// shift+ctrl+Right selects "alpha " and shift+Right adds "b"; Left without shift
				// collapses the selection.
				h.Keys("Home shift+ctrl+Right shift+Right");
				Assert.Equal("alpha b", box.SelectedContent.Text);
				h.Keys("Left");
				Assert.False(box.Selected);

				// Pressing the button at character 11 and releasing it at 14 selects "gam".
				h.Xdo(h.At(h.XOf(11) + 1, y) + " mousedown 1 " + h.At(h.XOf(14) + 1, y) + " mouseup 1");
				Assert.Equal("gam", box.SelectedContent.Text);
				// Double-clicking inside "beta" selects the whole word.
				h.Click(h.XOf(8), y, 2);
				Assert.Equal("beta", box.SelectedContent.Text);

				// From 3, CaretNextWord reaches 6; two steps back and one forward leave 5.
				box.SetCaret(3);
				box.CaretNextWord();
				Assert.Equal(6, box.InsPos);
				box.CaretPrevChar();
				box.CaretPrevChar();
				box.CaretNextChar();
				Assert.Equal(5, box.InsPos);
				box.CaretPrevWord();
				Assert.Equal(0, box.InsPos);
				box.CaretLineEnd();
				Assert.Equal(16, box.InsPos);
				box.CaretLineStart();
				box.CaretDocumentEnd();
				Assert.Equal(16, box.InsPos);
				box.CaretDocumentStart();
				Assert.Equal(0, box.InsPos);
				// Given a reversed range, the start becomes 6 and the caret goes to the second
				// argument, 6.
				box.SetSelection(10, 6);
				Assert.Equal(6, box.SelStart);
				Assert.Equal(6, box.InsPos);
				box.SelectAllText();
				Assert.Equal(16, box.SelEnd - box.SelStart);
				box.ClearSelection();
				Assert.False(box.Selected);

				// Up and Down leave a one-line box only when UpDownLeaves.
				List<string> left = new List<string>();
				box.CaretRunOutAtTop += delegate(Control sender, int x) { left.Add("top"); };
				box.CaretRunOutAtBottom += delegate(Control sender, int x) { left.Add("bottom"); };
				h.Keys("Up Down");
				box.UpDownLeaves = true;
				h.Keys("Up");
				box.CaretLineDown();
				Assert.Equal(new string[] { "top", "bottom" }, left);
				Assert.Equal(16, box.InsPos);
			}
		}

		[Fact]
		public void FormatsAndTagsApplyToTheSelection()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest box = h.Box;
				int formatChanges = 0;
				// Counts PosFormatChanged, raised as formats or the caret move.
				box.PosFormatChanged += delegate { formatChanges++; };
				box.SetContent(EditBoxHost.Text("plain text"), false);
				h.Click(1, h.LineY(0));
				box.SetSelection(0, 5);
				Assert.False(box.Options.Bold);
				// ctrl+b bolds only the selection 0–5, so index 5 (the space) stays plain; Options
				// follow it and the selection stays. A second ctrl+b removes the bold.
				h.Keys("ctrl+b");
				Assert.Equal(new bool[] { true, true, true, true, true, false }, box.Content.Attrs.Take(6).Select(a => a.bold));
				Assert.True(box.Options.Bold);
				Assert.Equal(0, box.SelStart);
				Assert.Equal(5, box.SelEnd);
				h.Keys("ctrl+b");
				Assert.False(box.Content.Attrs[0].bold);

				Uniscribe.Attr italic = Uniscribe.Attr.Default();
				italic.italic = true;
				// ApplyFormatting returns true when it changes the selection and false for the
				// same format again, which leaves the italic in place.
				Assert.True(box.ApplyFormatting(italic));
				Assert.False(box.ApplyFormatting(italic));
				Assert.True(box.Content.Attrs[4].italic);
				// Options.Italic follows the caret: position 3 lies inside the italic run, 8
				// outside it.
				box.SetCaret(3);
				Assert.True(box.Options.Italic);
				box.SetCaret(8);
				Assert.False(box.Options.Italic);
				Assert.True(formatChanges > 0);

				// Without a selection the format goes to the text typed next.
				h.Keys("ctrl+u");
				h.Type("U");
				Assert.True(box.Content.Attrs[8].underline);
				Assert.False(box.Content.Attrs[7].underline);

				box.SetCaret(5);
				// The empty tag takes one character at 5 and the caret goes after it; from 5,
				// Delete removes that character and the tag with it.
				box.InsertTag("x", EbTag.OpeningType.Empty);
				Assert.Equal("plain\ufffc teUxt", box.Content.Text);
				Assert.Equal("<x/>", ((EbTag)box.Content.Tags.Single()).URDisplayText);
				Assert.Equal(6, box.InsPos);
				box.CaretPrevChar();
				Assert.Equal(5, box.InsPos);
				h.Keys("Delete");
				Assert.Equal("plain teUxt", box.Content.Text);
				Assert.Empty(box.Content.Tags);

				// A letter typed after a tag takes the format of the plain character before the tag.
				Segment s = new Segment { Text = "Bold text", CharFormats = new CharFormat[] { format(0, 4, CharFormatType.Bold) } };
				s.AddTag(new ITag { Name = "t", Type = ITagType.Empty, pos = 5 });
				box.SetContent(SegmentConverter.Segment2Content(s), false);
				box.SetCaret(6);
				h.Type("a");
				Assert.Equal("Bold \ufffcatext", box.Content.Text);
				Assert.False(box.Content.Attrs[6].bold);
			}
		}

		[Fact]
		public void ClipboardCutsCopiesAndPastes()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest box = h.Box;
				// The EditContent constructor puts the tag's character at 2, giving "ab", U+FFFC,
				// "cd"; the first two letters are then bolded.
				box.SetContent(new EditContent("abcd", null, new Uniscribe.InlineObject[] { new EbTag(new ITag { Name = "x", pos = 2 }) }, false), false);
				h.Click(1, h.LineY(0));
				box.SetSelection(0, 2);
				h.Keys("ctrl+b");
				box.SelectAllText();
				// Copy writes plain text with the tag as "<x/>". Pasting at the end (5) adds a
				// second tag at 5 + 2 = 7, and the pasted "a" at 5 keeps its bold.
				h.Keys("ctrl+c");
				Assert.Equal("ab<x/>cd", Clipboard.GetText());
				Assert.True(box.CanPasteFromClipboard);
				h.Keys("End ctrl+v");
				Assert.Equal("ab\ufffccdab\ufffccd", box.Content.Text);
				Assert.Equal(new int[] { 2, 7 }, box.Content.Tags.Select(t => t.Pos));
				Assert.True(box.Content.Attrs[5].bold);

				// Cutting 0–3 takes "ab" and the tag, written again as "<x/>".
				box.SetSelection(0, 3);
				h.Keys("ctrl+x");
				Assert.Equal("cdab\ufffccd", box.Content.Text);
				Assert.Equal("ab<x/>", Clipboard.GetText());

				// Special characters typed by key combinations; a paste may purge them.
				box.SetContent(EditBoxHost.Text("a"), false);
				// ctrl+shift+space types U+00A0 and ctrl+minus types U+00AD.
				h.Keys("End ctrl+shift+space ctrl+minus");
				Assert.Equal("a\u00a0\u00ad", box.Content.Text);
				box.SelectAllText();
				box.CopyToClipBoard(false);
				// ctrl+shift+v pastes without the two special characters, so only "a" arrives;
				// PasteFromClipBoard(false) then pastes all three.
				h.Keys("End ctrl+shift+v");
				Assert.Equal("a\u00a0\u00ada", box.Content.Text);
				box.PasteFromClipBoard(false);
				Assert.Equal("a\u00a0\u00adaa\u00a0\u00ad", box.Content.Text);
				// A read-only box reports that it cannot paste.
				box.ReadOnly = true;
				Assert.False(box.CanPasteFromClipboard);
			}
		}

		[Fact]
		public void UndoAndRedoReplayTheRecords()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest box = h.Box;
				List<IUndoRedo> records = new List<IUndoRedo>();
				// UndoRedoChanged hands each new record over: typing "c" makes one record and each
				// BackSpace a "Delete".
				box.UndoRedoChanged += records.Add;
				box.SetContent(EditBoxHost.Text("ab"), false);
				h.Click(h.XOf(2) + 30, h.LineY(0));
				h.Type("c");
				h.Keys("BackSpace BackSpace");
				Assert.Equal("a", box.Content.Text);
				Assert.Equal(new string[] { "Type: \"c\"", "Delete", "Delete" }, records.Select(r => r.DisplayText));

				// Undoing the last delete restores "ab" with the caret at 2; undoing the first
				// delete restores "abc". Redo in the original order returns to "a".
				box.Undo(records[2]);
				Assert.Equal("ab", box.Content.Text);
				Assert.Equal(2, box.InsPos);
				box.Undo(records[1]);
				Assert.Equal("abc", box.Content.Text);
				box.Redo(records[1]);
				box.Redo(records[2]);
				Assert.Equal("a", box.Content.Text);

				// The list forms undo or redo all the records at once, and the count of 3 shows
				// that undo and redo add no records of their own.
				box.Undo(records, true);
				Assert.Equal("ab", box.Content.Text);
				box.Redo(records, false);
				Assert.Equal("a", box.Content.Text);
				Assert.Equal(3, records.Count);

				// With a text provider the record label comes from it; once it is removed, the
				// default "Replace" label returns.
				box.TextProvider = new Labels();
				box.SelectAllText();
				box.CopyToClipBoard(true);
				Assert.Equal("cut!", records.Last().DisplayText);
				box.TextProvider = null;
				box.Replace(0, 0, "z");
				Assert.Equal("Replace", records.Last().DisplayText);
			}
		}

		/// <summary>
		/// Drops the first two characters of the value's name, lower-cases the rest and adds "!".
		/// </summary>
		class Labels : ITextProvider
		{
			public string GetText(Texts what) { return what.ToString().Substring(2).ToLower() + "!"; }
		}

		[Fact]
		public void ToggleCaseCyclesTheSelection()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest box = h.Box;
				box.SetContent(EditBoxHost.Text("say hello world"), false);
				h.Click(1, h.LineY(0));
				// The selection covers "hello world" only; shift+F3 takes the same step as
				// ToggleCase, and four steps return to lower case with the selection kept at 4–15.
				box.SetSelection(4, 15);
				box.ToggleCase();
				Assert.Equal("say Hello world", box.Content.Text);
				h.Keys("shift+F3");
				Assert.Equal("say Hello World", box.Content.Text);
				box.ToggleCase();
				box.ToggleCase();
				Assert.Equal("say hello world", box.Content.Text);
				Assert.Equal(4, box.SelStart);
				Assert.Equal(15, box.SelEnd);
			}
		}

		/// <summary>
		/// Knows a few words; every item it gets is remembered, answered at once or on Answer.
		/// </summary>
		class Speller : IEditSpellingProvider
		{
			/// <summary>
			/// Texts of every item asked, in order of arrival.
			/// </summary>
			public List<string> Asked = new List<string>();
			/// <summary>
			/// When set, items wait in the held list until Answer is called; otherwise Analyze
			/// answers at once.
			/// </summary>
			public bool Hold;
			List<SpellingItem> _held = new List<SpellingItem>();
			IEditSpellingSink _sink;

			public void Analyze(IEditSpellingSink sender, SpellingItem item)
			{
				Analyze(sender, new SpellingItem[] { item });
			}

			/// <summary>
			/// Keeps the sink so that Answer can reply later to the box that asked.
			/// </summary>
			public void Analyze(IEditSpellingSink sender, SpellingItem[] items)
			{
				_sink = sender;
				Asked.AddRange(items.Select(i => i.Text));
				_held.AddRange(items);
				if (!Hold) Answer();
			}

			public void Answer()
			{
				// The flag is true for each non-blank item except "world" and "the", and the box
				// shows true as a curly underline; all held items are answered in one call.
				SpellingResult[] results = _held.Select(i => new SpellingResult(i.ItemID, i.Text.Trim().Length > 0 && i.Text != "world" && i.Text != "the")).ToArray();
				_held.Clear();
				_sink.ResultsReady(results);
			}
		}

		[Fact]
		public void SpellingMarksTheWordsTheCaretLeft()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest box = h.Box;
				Speller speller = new Speller();
				int complete = 0;
				box.SpellingComplete += delegate { complete++; };
				box.SpellingProvider = speller;
				Assert.True(box.HasSpellingProvider);
				box.SetContent(EditBoxHost.Text(""), false);
				h.Click(1, h.LineY(0));
				// A word is sent only once the caret leaves it: "helo" goes out when the space is
				// typed, and "world" only when Home moves the caret away.
				h.Type("helo");
				Assert.DoesNotContain("helo", speller.Asked);
				h.Type(" world");
				Assert.Contains("helo", speller.Asked);
				Assert.DoesNotContain("world", speller.Asked);
				Assert.False(box.AllItemsSpellChecked);
				h.Keys("Home");
				Assert.Contains("world", speller.Asked);
				Assert.True(box.AllItemsSpellChecked);
				Assert.True(complete > 0);
				// "helo" (0–3) is curly; the space at 4 and "w" at 5 are not.
				Assert.Equal(new bool[] { true, true, true, true, false, false }, box.Content.Attrs.Take(6).Select(a => a.curly));

				speller.Asked.Clear();
				// TriggerSpelling asks for every word again, in no promised order, hence the sort.
				box.TriggerSpelling();
				Assert.Equal(new string[] { "helo", "world" }, speller.Asked.OrderBy(w => w));
				Assert.True(box.Content.Attrs[0].curly);

				box.CaretDocumentEnd();
				// Typing at the end makes "worldx" a pending item; SpellcheckRemainingItems sends
				// it and raises SpellingComplete exactly once.
				h.Type("x");
				Assert.False(box.AllItemsSpellChecked);
				complete = 0;
				box.SpellcheckRemainingItems();
				Assert.Contains("worldx", speller.Asked);
				Assert.True(box.AllItemsSpellChecked);
				Assert.Equal(1, complete);

				// A provider answering at once: the event comes from SetContent itself.
				complete = 0;
				// The speller answers inside Analyze, so SetContent alone checks every word and
				// raises the event once.
				box.SetContent(EditBoxHost.Text("Ths is a tset"), false);
				Assert.True(box.AllItemsSpellChecked && box.Content.Attrs[0].curly);
				Assert.Equal(1, complete);
			}
		}

		[Fact]
		public void HighlightLayersShowAndSignalDoubleClicks()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest box = h.Box;
				box.SetContent(EditBoxHost.Text("find the term here"), false);
				HL[] terms = new HL[18];
				// Layer 1 covers "term", characters 9–12; it shows in each attribute as the value
				// 2 in highlight.
				for (int i = 9; i < 13; i++) terms[i] = new HL("term base");
				box.SetHL(1, terms);
				Assert.Equal(Enumerable.Range(0, 18).Select(i => i >= 9 && i < 13), box.Content.Attrs.Select(a => (a.highlight & 2) != 0));

				List<string> signals = new List<string>();
				box.SignalHighlightDoubleClick += delegate(int layer, int pos) { signals.Add(layer + "@" + pos); };
				box.MouseDoubleClick += delegate(Control sender, MouseEventArgs e) { signals.Add("double"); };
				// With signalling on, a double-click in the layer raises MouseDoubleClick and then
				// the layer's signal with the layer and position, and selects nothing. A
				// double-click outside it still selects the word.
				box.SetSignalHighlightDoubleClick(1, true);
				h.Click(h.XOf(10) + 2, h.LineY(0), 2);
				Assert.Equal(new string[] { "double", "1@10" }, signals);
				Assert.False(box.Selected);
				h.Click(h.XOf(1) + 2, h.LineY(0), 2);
				Assert.Equal("find", box.SelectedContent.Text);

				box.ClearHL(1);
				Assert.All(box.Content.Attrs, a => Assert.Equal(0, a.highlight));
			}
		}

		[Fact]
		public void TextWrapsGrowsTruncatesAndScrolls()
		{
			using (EditBoxHost h = new EditBoxHost(200))
			{
				IEditBoxTest box = h.Box;
				int sizeChanges = 0;
				box.ItemSizeChanged += delegate { sizeChanges++; };
				box.SetContent(EditBoxHost.Text("one"), false);
				// With one line, the control height is the line height plus a border above and
				// below, the same as TextHeight gives.
				int line = box.LineHeight, border = box.YBorder;
				Assert.Equal(line + 2 * border, h.Control.Height);
				Assert.Equal(h.Control.Height, box.TextHeight(200, 0));
				// Ink gives one count per pixel row: some rows of the first line have ink and
				// every row below it has none.
				int[] ink = h.Ink();
				Assert.Contains(ink.Skip(border).Take(line), n => n > 0);
				Assert.All(ink.Skip(border + line), n => Assert.Equal(0, n));
				// The painter's debug options draw their marks.
				box.SetOption("ShowWordStops", true);
				Assert.NotEqual(ink, h.Ink());
				box.SetOption("ShowWordStops", false);
				Assert.Equal(ink, h.Ink());

				// Twelve "word"s must wrap to at least three lines; the height grows to a whole
				// number of lines plus borders, and ItemSizeChanged has fired once by now.
				string words = string.Concat(Enumerable.Repeat("word ", 12)).Trim();
				box.SetContent(EditBoxHost.Text(words), false);
				Assert.Equal(1, sizeChanges);
				int lines = (h.Control.Height - 2 * border) / line;
				Assert.True(lines >= 3);
				Assert.Equal(lines * line + 2 * border, h.Control.Height);
				Assert.Equal(h.Control.Height, box.TextHeight(200, 0));
				// At a much larger width the same text fits on one line.
				Assert.Equal(line + 2 * border, box.TextHeight(2000, 0));
				ink = h.Ink();
				Assert.Contains(ink.Skip(border + (lines - 1) * line).Take(line), n => n > 0);
				Assert.All(ink.Skip(border + lines * line), n => Assert.Equal(0, n));

				// Moving a line down lands strictly inside the text, on the second line; moving up
				// returns to 0.
				box.CaretLineDown();
				int second = box.InsPos;
				Assert.True(second > 0 && second < words.Length);
				box.CaretLineUp();
				Assert.Equal(0, box.InsPos);

				// Capped by MaxHeight: the wheel moves the caret a line and scrolls with it.
				box.MaxHeight = 2 * line + 2 * border;
				Assert.Equal(box.MaxHeight, h.Control.Height);
				Assert.Equal(box.MaxHeight, box.TextHeight(200, box.MaxHeight));
				for (int i = 1; i < lines; i++)
					Assert.True(box.HandleWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120)));
				Assert.False(box.HandleWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120)));
				Assert.Equal((lines - 2) * line, box.VPos);
				// Scrolled one line, a click on the first visible row lands at the start of the
				// second line, where CaretLineDown went.
				box.VPos = line;
				Assert.Equal(line, box.VPos);
				box.SimulateClick(1, h.LineY(0));
				Assert.Equal(second, box.InsPos);
				box.VPos = 0;

				// Truncated: cut at MaxHeight with an ellipsis at the end of the last line shown.
				int[] before = h.Ink();
				box.Truncated = true;
				Assert.Equal(box.MaxHeight, h.Control.Height);
				Assert.NotEqual(before.Skip(border + line).Take(line), h.Ink().Skip(border + line).Take(line));
			}
		}
		class AutoCorrectList : IAutoCorrectEnvironment
		{
			/// <summary>
			/// Only "teh" has a replacement; null means no change.
			/// </summary>
			public string GetReplacement(string word) { return word == "teh" ? "the" : null; }
		}

		[Fact]
		public void CoupledBoxesShareOneSelectionAndTypedWordsAutoCorrect()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest a = h.Box;
				// The second box comes from the factory and sits below the first on the host's
				// form.
				IEditBoxTest b = (IEditBoxTest)EditBoxFactory.Create();
				((Control)b).Location = new System.Drawing.Point(10, 100);
				h.Form.Controls.Add((Control)b);
				a.SetContent(EditBoxHost.Text("source"), false);
				b.SetContent(EditBoxHost.Text("target"), false);
				// While coupled, selecting in one box clears the other's selection; after DeCouple
				// both can hold one.
				a.Couple(b);
				a.SelectAllText();
				b.SetSelection(0, 3);
				Assert.False(a.Selected);
				a.SelectAllText();
				Assert.False(b.Selected);
				a.DeCouple();
				b.SelectAllText();
				Assert.True(a.Selected && b.Selected);

				List<IUndoRedo> records = new List<IUndoRedo>();
				a.UndoRedoChanged += records.Add;
				a.AutoCorrectEnvironment = new AutoCorrectList();
				a.SetContent(EditBoxHost.Text(""), false);
				h.Click(1, h.LineY(0));
				// Each "teh" is corrected when a space or comma ends it, and each correction is
				// its own "AutoCorrect" record, so undoing the last one reverts only the second
				// word.
				h.Type("teh teh,");
				Assert.Equal("the the,", a.Content.Text);
				Assert.Equal(2, records.Count(r => r.DisplayText == "AutoCorrect"));
				a.Undo(records.Last());
				Assert.Equal("the teh,", a.Content.Text);
			}
		}
	}
}
