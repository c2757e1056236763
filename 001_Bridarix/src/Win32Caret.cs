using System;
using System.Runtime.InteropServices;
using System.Drawing;

/// <summary>
/// P/Invoke declarations for the user32 caret functions. The Win32 caret belongs to a thread, so
/// these calls act on the caret of the calling thread. One caret exists per thread at a time.
/// </summary>
public class Win32Caret
{
	//=====================================================================
	// This DLL imported function turns on the visibility of the caret
	// specified by the handle.
	[DllImport("user32.dll")]
	public static extern bool ShowCaret(IntPtr hWnd);

	//=====================================================================
	// This DLL imported function turns off the visibility of the caret
	// specified by the handle.
	[DllImport("user32.dll")]
	public static extern bool HideCaret(IntPtr hWnd);

	//=====================================================================
	// This DLL imported function retrieves the location of the screen caret.
	[DllImport("user32.dll")]
	public static extern bool GetCaretPos(out Point lpPoint);

	//=====================================================================
	// This DLL imported function sets the location of the screen caret.
	[DllImport("user32.dll")]
	public static extern bool SetCaretPos(int X, int Y);

	//=====================================================================
	// This DLL imported function creates an image or color bar of the caret.
	[DllImport("user32.dll")]
	public static extern bool CreateCaret(IntPtr hWnd, IntPtr hBitmap, int nWidth, int nHeight);

	//=====================================================================
	// This DLL imported function destroys the caret's current image
	[DllImport("user32.dll")]
	public static extern bool DestroyCaret();

	//=====================================================================
	// This DLL imported function sets the blink rate
	[DllImport("user32.dll")]
	public static extern bool SetCaretBlinkTime(uint uMSeconds);

	//=====================================================================
	// This DLL imported function gets the blink rate
	[DllImport("user32.dll")]
	public static extern uint GetCaretBlinkTime();
}
