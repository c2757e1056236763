using System.Windows.Forms;
using System.Runtime.InteropServices;

/// <summary>
/// Shows and hides the mouse cursor at most once per state. The cursor display counter accumulates,
/// so every hide would need its own show.
/// </summary>
public class Win32MouseCursor
{
	[DllImport("user32.dll")]
	private static extern bool GetCursorInfo(ref CURSORINFO pci);

	#region Constants
	private const int CURSOR_SHOWING = 0x0001;
	#endregion

	#region Private fields
	//=======================================================================
	/// <summary>
	/// Az egerkurzor legutolso pozicioja kepernyokoordinatakban
	/// </summary>
	private static POINT _last;

	/// <summary>
	/// Filled by Visible. Hide and Show read the cursor position from the latest query.
	/// </summary>
	private static CURSORINFO ci = default(CURSORINFO);
	#endregion

	private static bool Visible()
	{
		ci.cbSize = Marshal.SizeOf(typeof(CURSORINFO));
		GetCursorInfo(ref ci);
		return ci.flags == CURSOR_SHOWING;
	}

	//=======================================================================
	/// <summary>
	/// A C# fv csak enable/disable-re van, a Win32-es pedig erokkel halmozodik
	/// ezert modositunk igy
	/// </summary>
	public static void Hide()
	{
		if (Visible())
		{
			Cursor.Hide();
			// Remembers where the cursor was hidden, so that a move message reporting the same
			// spot does not reveal it.
			_last = ci.ptScreenPos;
		}
	}

	//=======================================================================
	/// <summary>
	/// Ugyanaz mint Cursor.Show, de azonositja, hogy melyik uzenet miatt tortent
	/// </summary>
	/// <param name="msg"></param>
	public static void Show(WM msg)
	{
		// Only client and non-client mouse messages can bring the cursor back. Other messages
		// leave it hidden.
		if (!((msg >= WM.WM_MOUSEFIRST && msg <= WM.WM_MOUSELAST) ||		// normal mouse messages
			// Non client area mouse messages are completely out of our control, as we don't render them ourselves.
			(msg >= WM.WM_NCMOUSEMOVE && msg <= WM.WM_NCXBUTTONDBLCLK)))	// nc mouse messages
			return;
		// Visible refreshes ci, so the comparison below uses the current cursor position.
		if (!Visible())
		{
			// Don't show if it's a WM_MOUSEMOVE message and the mouse cursor did not really move
			// Note: at BeginDrag we receive a WM_LBUTTONUP that was actually consumed by the Grid.
			// Handling this message will call the Win32MouseCursor.Show function which will
			// call Cursor.Show making the mouse cursor visible even if it was hidden during the
			// drag operation.
			// Explanation: The WM_MOUSEMOVE message in itself can be ignored, but this is a
			// workaround to make sure that if the mouse cursor is about to appear within the
			// bounds of the grid (that is handled as MouseMove), then the mouse is shown.
			// This has to be done because the WM_LBUTTONUP that was handled by Grid.
			// "messed up" the mouse cursor which was resulting in a permanently invisible
			// mouse cursor even after the drag was over.
			if (msg != WM.WM_MOUSEMOVE && msg != WM.WM_NCMOUSEMOVE ||
				ci.ptScreenPos.x != _last.x || ci.ptScreenPos.y != _last.y)
			{
				Cursor.Show();
			}
		}
	}
}
