using System;

namespace Bridarix.EditBox
{
	/// <summary>
	/// One highlighted character of a highlight layer, with the text its creator gives for it.
	/// </summary>
	[Serializable]
	public class HL
	{
		public string Text;

		public HL(string text)
		{
			Text = text;
		}
	}
}
