using System;
using System.Collections.Generic;
using System.Text;
using Bridarix.EditBox;

namespace Uniscribe
{
	/// <summary>
	/// Undo/redo record of one Replace: the items NewList put in place of OldList from item index
	/// Pos on, both with positions relative to the start of the replaced region, and the caret
	/// before and after.
	/// </summary>
	internal class EditItem : IUndoRedo
	{
		public int Pos;
		public int CaretBefore;
		public int CaretAfter;
		public List<Item> NewList;
		public List<Item> OldList;

		bool _mark;
		string _displayText = "";

		public EditItem(int pos, int caretBefore, int caretAfter, List<Item> newList, List<Item> oldList)
		{
			Pos = pos;
			CaretBefore = caretBefore;
			CaretAfter = caretAfter;
			NewList = newList;
			OldList = oldList;
		}

		public bool Mark { get { return _mark; } set { _mark = value; } }

		public string DisplayText { get { return _displayText; } set { _displayText = value; } }

		/// <summary>
		/// The text the record puts in place, each tag as its URDisplayText.
		/// </summary>
		public string Text
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (Item item in NewList)
				{
					EbTag tag = item.IsTag ? item.ItemTag as EbTag : null;
					sb.Append(tag != null ? tag.URDisplayText : item.Text);
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// The items are cloned, since replaying a record moves the items it hands over.
		/// </summary>
		public object Clone()
		{
			EditItem ret = (EditItem)MemberwiseClone();
			ret.NewList = NewList.ConvertAll(delegate(Item i) { return (Item)i.Clone(); });
			ret.OldList = OldList.ConvertAll(delegate(Item i) { return (Item)i.Clone(); });
			return ret;
		}
	}
}
