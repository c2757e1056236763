/*
 * Maps each Texts value handled below to a fixed English label, throwing for any other value.
 */
using System;

namespace Bridarix.EditBox
{
	class DefaultTextProvider : ITextProvider
	{
		public string GetText(Texts what)
		{
			switch (what)
			{
				case Texts.URGeneral:				return "Edit";
				// {0} is a composite format placeholder, so callers must pass this label through a
				// formatting call such as string.Format.
				case Texts.URType:					return "Type: \"{0}\"";
				case Texts.URDelete:				return "Delete";
				case Texts.URDeleteSelection:		return "Delete selection";
				case Texts.URDeleteWord:			return "Delete word";
				case Texts.URCut:					return "Cut";
				case Texts.URPaste:					return "Paste";
				case Texts.URMove:					return "Move";
				case Texts.URFormat:				return "Format";
				case Texts.URDrop:					return "Drag and drop";
				case Texts.URAutoCorrect:			return "AutoCorrect";
				case Texts.URReplace:				return "Replace";
				case Texts.URIME:					return "IME input: \"{0}\"";
				case Texts.URTOGGLECASE:			return "Toggle case";
				// A Texts member without a case here makes GetText throw at runtime instead of
				// returning null.
				default:							throw new InvalidOperationException("Forgotten text ID");
			}
		}
	}
}
