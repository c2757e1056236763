using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Bridarix.EditBox;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The rules and error paths the edit box's jobs rest on: the routing of keys and clicks to the
	/// host, the keyboard filter, special characters, refusals and late spelling results.
	/// </summary>
	[Collection("EditBox")]
	public class EditBoxRuleTests
	{
		[Fact]
		public void KeysAndClicksGoToTheHostFirst()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest box = h.Box;
				List<string> seen = new List<string>();
				// Marking Q handled keeps it out of the text, so typing "qz" at the start gives
				// "zab".
				box.KeyPressed += delegate(KeyEventArgs e) { e.Handled = e.KeyCode == Keys.Q; };
				box.TabPressed += delegate { seen.Add("tab"); };
				box.GridNavigationKey += delegate(KeyEventArgs e) { seen.Add(e.KeyCode.ToString()); };
				box.InsertionShortcut += delegate(int n) { seen.Add("shortcut" + n); };
				box.SetContent(EditBoxHost.Text("ab"), false);
				h.Click(1, h.LineY(0));
				h.Type("qz");
				// None of these keys changes the text. Each reaches the host through its own
				// event, in the order pressed.
				h.Keys("Tab Return Escape Prior Next ctrl+3");
				Assert.Equal("zab", box.Content.Text);
				Assert.Equal(new string[] { "tab", Keys.Enter.ToString(), Keys.Escape.ToString(), Keys.PageUp.ToString(), Keys.PageDown.ToString(), "shortcut3" }, seen);

				// 20 pixels past the end of "zab".
				int end = h.XOf(3) + 20;
				box.SetCaret(1);
				bool take = true;
				// Returning true takes the click from the box, so the caret stays at 1.
				box.MouseSBH += delegate(object sender, ref MouseEventArgs e, MouseSB.Msg m, bool sink) { seen.Add(m + (sink ? " sink" : "")); return take; };
				h.Click(end, h.LineY(0));
				Assert.Equal(1, box.InsPos);
				// Skip(6) drops the key entries. Move messages are left out because their count
				// depends on pointer motion.
				Assert.Equal(new string[] { "Down", "Up" }, seen.Skip(6).Where(s => s != "Move"));
				IEditBoxTest master = (IEditBoxTest)EditBoxFactory.Create();
				master.Couple(box);
				// After coupling, the handler sees the up message with sink set. Returning false
				// lets the box put the caret at the end, 3.
				take = false;
				h.Click(end, h.LineY(0));
				Assert.Equal(3, box.InsPos);
				Assert.Contains("Up sink", seen);
				master.Dispose();
			}
		}

		[Fact]
		public void KeyboardFilterAndSpecialCharacters()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest box = h.Box;
				box.SetContent(EditBoxHost.Text(""), false);
				h.Click(1, h.LineY(0));
				// While input is swallowed, "lost" leaves no text.
				box.SwallowKeyboardInput();
				h.Type("lost");
				box.ProcessKeyboardInput();
				// ctrl+shift+minus gives U+2011. ctrl+shift+l gives nothing here; it and
				// ctrl+shift+r insert U+200E and U+200F only once Test is set.
				h.Keys("a ctrl+shift+minus ctrl+shift+l");
				Assert.Equal("a\u2011", box.Content.Text);
				box.Test = true;
				h.Keys("ctrl+shift+l ctrl+shift+r");
				Assert.Equal("a\u2011\u200e\u200f", box.Content.Text);
			}
		}

		/// <summary>
		/// An undo record the box did not make; Undo rejects it with InvalidCastException.
		/// </summary>
		class Foreign : IUndoRedo
		{
			public bool Mark { get; set; }
			public string DisplayText { get; set; }
			public string Text { get { return ""; } }
			public object Clone() { return this; }
		}

		[Fact]
		public void RefusalsAndErrors()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest box = h.Box;
				box.SetContent(EditBoxHost.Text("Some text"), false);
				Assert.Throws<InvalidCastException>(() => box.Undo(new Foreign()));
				Assert.Throws<ArgumentException>(() => box.SetOption("NoSuchOption", true));
				box.SetOption("ShowNonPrintable", true);
				Assert.True(box.Options.ShowNonPrintable);

				int records = 0;
				box.UndoRedoChanged += delegate { records++; };
				// In a read-only box, formatting, case, tags, cut and paste are all refused. No
				// undo record is raised and the box stays clean.
				box.ReadOnly = true;
				box.SelectAllText();
				Uniscribe.Attr bold = Uniscribe.Attr.Default();
				bold.bold = true;
				Assert.False(box.ApplyFormatting(bold));
				box.ToggleCase();
				box.InsertTag("x", EbTag.OpeningType.Open);
				box.CopyToClipBoard(true);
				box.PasteFromClipBoard(false);
				Assert.Equal("Some text", box.Content.Text);
				Assert.False(box.Content.Attrs[0].bold);
				Assert.Equal(0, records);
				Assert.False(box.Dirty);
			}
		}

		[Fact]
		public void StrongDirectionCoversWholeBlocksAndTheLastCodeUnit()
		{
			CharacterInfo info = CharacterInfo.Instance;
			Assert.True(info.IsBiDiStrong('\u4e2d') && info.IsBiDiStrong('\u3500') && info.IsBiDiStrong('\ud55c'));
			// Whole CJK and Hangul blocks count as strong, but U+FFFF, the last code unit, does
			// not.
			Assert.False(info.IsBiDiStrong('\uffff'));
		}

		/// <summary>
		/// Holds the items it gets and answers them on another thread when told.
		/// </summary>
		class LateSpeller : IEditSpellingProvider
		{
			List<SpellingItem> _held = new List<SpellingItem>();
			IEditSpellingSink _sink;
			public void Analyze(IEditSpellingSink sender, SpellingItem item) { Analyze(sender, new SpellingItem[] { item }); }
			public void Analyze(IEditSpellingSink sender, SpellingItem[] items) { _sink = sender; _held.AddRange(items); }
			public void AnswerFromThread()
			{
				SpellingResult[] results = _held.Select(i => new SpellingResult(i.ItemID, i.Text.Trim().Length > 0)).ToArray();
				_held.Clear();
				// Results come from another thread, and Join makes sure the call has returned
				// before the test pumps messages.
				Thread t = new Thread(() => _sink.ResultsReady(results));
				t.Start();
				t.Join();
			}
		}

		[Fact]
		public void LateSpellingResultsCountOnlyForWordsStillThere()
		{
			using (EditBoxHost h = new EditBoxHost())
			{
				IEditBoxTest box = h.Box;
				LateSpeller speller = new LateSpeller();
				box.SpellingProvider = speller;
				box.SetContent(EditBoxHost.Text(""), false);
				h.Click(1, h.LineY(0));
				h.Type("helo ");
				h.Keys("Home");
				// Typing x turns "helo" into "xhelo", so the late answer for "helo" must leave no
				// mark.
				h.Type("x");
				speller.AnswerFromThread();
				// Pumping gives the box time to take in results handed over from the other thread.
				h.Pump(100);
				Assert.False(box.Content.Attrs[0].curly);
				Assert.False(box.AllItemsSpellChecked);
				// Leaving the changed word sends it again, and this answer marks it.
				h.Keys("End");
				speller.AnswerFromThread();
				h.Pump(100);
				Assert.True(box.Content.Attrs[0].curly);
				Assert.True(box.AllItemsSpellChecked);
				// Removing the provider also clears the curly marks.
				box.SpellingProvider = null;
				Assert.False(box.HasSpellingProvider);
				Assert.False(box.Content.Attrs[0].curly);
			}
		}
	}
}
