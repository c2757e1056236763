/*
 * Plain holder of two public colors: background and text.
 */
using System.Drawing;
using Uniscribe;
using System.Windows.Forms;

namespace Bridarix.EditBox
{
	public class ViewOptions
	{
		public Color BackColor;
		public Color TextColor;

		public ViewOptions()
		{
		}
	}
}
