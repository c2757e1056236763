using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using RentaZo.Common;
using Uniscribe;

namespace Bridarix.EditBox
{
	/// <summary>
	/// An inline tag as it stands in the edited text. TagData is the segment's tag; an EbTag
	/// without TagData marks a segment part boundary.
	/// </summary>
	[Serializable]
	public class EbTag : InlineObject
	{
		public enum OpeningType
		{
			Open,
			Close,
			Empty
		}

		public ITag TagData;

		/// <summary>
		/// A segment part boundary at pos.
		/// </summary>
		public EbTag(int pos)
		{
			Pos = pos;
		}

		public EbTag(ITag tag)
		{
			TagData = tag;
			Pos = tag.pos;
		}

		/// <summary>
		/// A new tag of the given name and type, at position 0.
		/// </summary>
		public EbTag(string name, OpeningType open)
		{
			TagData = new ITag();
			TagData.Name = name;
			TagData.Type = open == OpeningType.Open ? ITagType.Open : open == OpeningType.Close ? ITagType.Close : ITagType.Empty;
		}

		public OpeningType Opening
		{
			get
			{
				if (TagData == null) return OpeningType.Empty;
				return TagData.Type == ITagType.Open ? OpeningType.Open : TagData.Type == ITagType.Close ? OpeningType.Close : OpeningType.Empty;
			}
		}

		public string Name
		{
			get { return TagData == null ? "" : TagData.Name; }
		}

		/// <summary>
		/// Real tags are numbered; segment part boundaries are not.
		/// </summary>
		public override bool Numbered
		{
			get { return TagData != null; }
		}

		/// <summary>
		/// The tag as the undo/redo texts show it: &lt;b&gt;, &lt;/b&gt; or &lt;br/&gt;; empty for a
		/// segment part boundary.
		/// </summary>
		public string URDisplayText
		{
			get
			{
				if (TagData == null) return "";
				switch (Opening)
				{
					case OpeningType.Open: return "<" + Name + ">";
					case OpeningType.Close: return "</" + Name + ">";
					default: return "<" + Name + "/>";
				}
			}
		}

		/// <summary>
		/// The text drawn in the tag: its name, or in short mode its number.
		/// </summary>
		public string DisplayText(InlineTagShowState state)
		{
			if (TagData == null) return "";
			return state == InlineTagShowState.ShowInShortMode ? QIX.ToString() : Name;
		}

		/// <summary>
		/// A box with the display text; an opening tag points right, a closing one left.
		/// </summary>
		protected override Bitmap DrawImage(Font font, int height, EditBoxOptions options)
		{
			bool special = TagData == null;
			string text = DisplayText(options.TagState);
			int tip = height / 3;
			using (Font tagFont = new Font(font.FontFamily, font.Size * 0.8f, FontStyle.Regular, font.Unit))
			{
				int textWidth;
				using (Bitmap tmp = new Bitmap(1, 1))
				using (Graphics tg = Graphics.FromImage(tmp))
					textWidth = (int)Math.Ceiling(tg.MeasureString(text, tagFont).Width);
				int left = Opening == OpeningType.Close ? tip : 1;
				int right = left + Math.Max(textWidth, special ? 2 : height / 2) + 2;
				int width = right + (Opening == OpeningType.Open ? tip : 1) + 1;
				int h = Math.Max(height - 2, 4);
				Bitmap bmp = new Bitmap(width, height);
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.SmoothingMode = SmoothingMode.AntiAlias;
					Point[] shape;
					int top = 1, bottom = top + h - 1, mid = (top + bottom) / 2;
					if (Opening == OpeningType.Open)
						shape = new Point[] { new Point(left, top), new Point(right, top), new Point(width - 2, mid), new Point(right, bottom), new Point(left, bottom) };
					else if (Opening == OpeningType.Close)
						shape = new Point[] { new Point(1, mid), new Point(left, top), new Point(right, top), new Point(right, bottom), new Point(left, bottom) };
					else
						shape = new Point[] { new Point(left, top), new Point(right, top), new Point(right, bottom), new Point(left, bottom) };
					using (SolidBrush bg = new SolidBrush(options.GetColor(special ? EditBoxColors.SpecialITagBackground : EditBoxColors.ITagBackground)))
						g.FillPolygon(bg, shape);
					using (Pen border = new Pen(options.GetColor(special ? EditBoxColors.SpecialITagBorder : EditBoxColors.ITagBorder)))
						g.DrawPolygon(border, shape);
					using (SolidBrush fg = new SolidBrush(options.GetColor(special ? EditBoxColors.SpecialITagText : EditBoxColors.ITagText)))
						g.DrawString(text, tagFont, fg, left + 1, top + (h - tagFont.GetHeight(g)) / 2);
				}
				return bmp;
			}
		}

		/// <summary>
		/// The tag data is copied too, so the clone's tag can change on its own.
		/// </summary>
		public override object Clone()
		{
			EbTag ret = (EbTag)base.Clone();
			if (TagData != null) ret.TagData = TagData.Clone();
			return ret;
		}
	}
}
