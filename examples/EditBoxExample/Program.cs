// A form with one edit box holding a sample segment (text, an inline tag, a bold run). The program
// gives the box what a host gives: fonts, a word-list spelling provider and an autocorrect list. It
// keeps the undo records the box raises (Ctrl+Z undoes, Ctrl+Y redoes) and prints the box's content
// when the window closes (Esc closes it). Usage: EditBoxExample.exe (under xvfb-run where there is no display).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Bridarix.EditBox;
using RentaZo.Common;
using RentaZo.Common.Doc;

static class Program
{
	class Graphics : IGraphicsProvider
	{
		Font[] _fonts = new Font[8];
		public InlineTagShowState InlineTagShowState { get { return InlineTagShowState.ShowInNormalMode; } }
		public bool ShowNonPrintable { get { return false; } }
		public Font GetDisplayFont(uint fontIX, bool CJK)
		{
			// fontIX bits: 1 bold, 2 italic, 4 underline (the FontStyle bits).
			if (_fonts[fontIX] == null) _fonts[fontIX] = new Font(FontFamily.GenericSansSerif, 14, (FontStyle)fontIX);
			return _fonts[fontIX];
		}
		public void Dispose()
		{
			foreach (Font f in _fonts) if (f != null) f.Dispose();
		}
	}

	class WordList : IEditSpellingProvider
	{
		HashSet<string> _words = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{ "the", "quick", "brown", "fox", "jumps", "over", "lazy", "dog", "a", "and", "hello", "world" };
		public void Analyze(IEditSpellingSink sender, SpellingItem item)
		{
			Analyze(sender, new SpellingItem[] { item });
		}
		public void Analyze(IEditSpellingSink sender, SpellingItem[] items)
		{
			List<SpellingResult> results = new List<SpellingResult>();
			foreach (SpellingItem item in items)
			{
				string word = item.Text.Trim().Trim('.', ',', '!', '?', ';', ':');
				results.Add(new SpellingResult(item.ItemID, word.Length > 0 && char.IsLetter(word[0]) && !_words.Contains(word)));
			}
			sender.ResultsReady(results.ToArray());
		}
	}

	class AutoCorrect : IAutoCorrectEnvironment
	{
		Dictionary<string, string> _list = new Dictionary<string, string> { { "teh", "the" }, { "adn", "and" }, { "wrold", "world" } };
		public string GetReplacement(string word)
		{
			string repl;
			return _list.TryGetValue(word, out repl) ? repl : null;
		}
	}

	[STAThread]
	static void Main()
	{
		Segment segment = new Segment();
		segment.Text = "The quick brown fox jumps over the lazy dog.";
		ITag tag = new ITag();
		tag.Name = "b";
		tag.pos = 10;
		segment.AddTag(tag);
		CharFormat bold = new CharFormat();
		bold.Start = 4;
		bold.Length = 5;
		bold.FormatType = CharFormatType.Bold;
		segment.CharFormats = new CharFormat[] { bold };

		List<IUndoRedo> undo = new List<IUndoRedo>(), redo = new List<IUndoRedo>();
		using (Graphics graphics = new Graphics())
		using (Form form = new Form())
		{
			IEditBox box = EditBoxFactory.Create();
			Control control = (Control)box;
			form.Text = "Edit box example";
			form.StartPosition = FormStartPosition.Manual;
			form.Location = new Point(0, 0);
			form.ClientSize = new Size(520, 200);
			control.Location = new Point(10, 10);
			form.Controls.Add(control);
			box.GraphicsProvider = graphics;
			box.SpellingProvider = new WordList();
			box.AutoCorrectEnvironment = new AutoCorrect();
			box.SetSize(500, 40);
			box.SetContent(SegmentConverter.Segment2Content(segment), false);
			box.UndoRedoChanged += delegate(IUndoRedo record)
			{
				undo.Add(record);
				redo.Clear();
			};
			box.KeyPressed += delegate(KeyEventArgs e)
			{
				List<IUndoRedo> from = e.KeyData == (Keys.Control | Keys.Z) ? undo : e.KeyData == (Keys.Control | Keys.Y) ? redo : null;
				if (from == null) return;
				e.Handled = true;
				if (from.Count == 0) return;
				IUndoRedo record = from[from.Count - 1];
				from.RemoveAt(from.Count - 1);
				if (from == undo) { box.Undo(record); redo.Add(record); }
				else { box.Redo(record); undo.Add(record); }
				Console.WriteLine("{0}: {1}", from == undo ? "undone" : "redone", record.DisplayText);
			};
			// Escape is a grid navigation key for the box; here it closes the window.
			box.GridNavigationKey += delegate(KeyEventArgs e) { if (e.KeyCode == Keys.Escape) form.Close(); };
			form.FormClosing += delegate
			{
				Segment result = SegmentConverter.Content2Segment(box.Content);
				Console.WriteLine("text: " + result.Text);
				Console.WriteLine("with tags: " + box.Content.URDisplayText);
				foreach (CharFormat cf in result.CharFormats)
					Console.WriteLine("{0}: \"{1}\"", cf.FormatType, result.Text.Substring(cf.Start, cf.Length));
				foreach (SpellingErrorInText error in result.SpellingErrors)
					Console.WriteLine("misspelt: \"{0}\"", result.Text.Substring(error.Start, error.Length));
			};
			Application.Run(form);
		}
	}
}
