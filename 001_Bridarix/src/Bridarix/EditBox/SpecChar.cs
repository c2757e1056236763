using System.Windows.Forms;

namespace Bridarix.EditBox
{
	/// <summary>
	/// Pairs a key combination with the character it produces. The two-argument constructor leaves
	/// testOnly false.
	/// </summary>
	struct SpecChar
	{
		public bool testOnly;		// Do we need a character for a TEST or also for a TYPE?
		public Keys keys;
		public char c;
		public SpecChar(Keys keys_, char c_)
		{
			keys = keys_;
			c = c_;
			testOnly = false;
		}

		public SpecChar(Keys keys_, char c_, bool testOnly_)
		{
			keys = keys_;
			c = c_;
			testOnly = testOnly_;
		}
	}
}
