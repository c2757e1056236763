using System;
using System.Runtime.InteropServices;

/// <summary>
/// P/Invoke declarations and constants for GDI and some user32 drawing calls. Handles from
/// CreateSolidBrush and the CreateRectRgn functions are released with DeleteObject. Stock objects
/// from GetStockObject are not deleted.
/// </summary>
public class Gdi32
{
	/// <summary>
	/// Mode values for the fnMode parameter of ExtSelectClipRgn, which takes them as int.
	/// </summary>
	public enum CombineRgnStyles : int
	{
		//========================================================================
		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/gdi/rgnobjs_1vv9.asp
		/// <summary>
		/// Creates the intersection of the two combined regions.
		/// </summary>
		RGN_AND = 1,
		/// <summary>
		/// Creates the union of two combined regions.
		/// </summary>
		RGN_OR = 2,
		/// <summary>
		/// Creates the union of two combined regions except for any overlapping areas.
		/// </summary>
		RGN_XOR = 3,
		/// <summary>
		/// Combines the parts of hrgnSrc1 that are not part of hrgnSrc2.
		/// </summary>
		RGN_DIFF = 4,
		/// <summary>
		/// Creates a copy of the region identified by hrgnSrc1.
		/// </summary>
		RGN_COPY = 5,
		/// <summary>
		/// RGN_MIN and RGN_MAX bound the valid modes, 1 to 5.
		/// </summary>
		RGN_MIN = RGN_AND,
		RGN_MAX = RGN_COPY
	}

	//====================================================================
	public enum StockObjects : int
	{
		/// <summary>
		/// Indices for GetStockObject. The values are the Win32 ones and must not be renumbered; 9
		/// has no entry here.
		/// </summary>
		WHITE_BRUSH = 0,
		LTGRAY_BRUSH = 1,
		GRAY_BRUSH = 2,
		DKGRAY_BRUSH = 3,
		BLACK_BRUSH = 4,
		NULL_BRUSH = 5,
		/// <summary>
		/// Same stock object as NULL_BRUSH.
		/// </summary>
		HOLLOW_BRUSH = NULL_BRUSH,
		WHITE_PEN = 6,
		BLACK_PEN = 7,
		NULL_PEN = 8,
		OEM_FIXED_FONT = 10,
		ANSI_FIXED_FONT = 11,
		ANSI_VAR_FONT = 12,
		SYSTEM_FONT = 13,
		DEVICE_DEFAULT_FONT = 14,
		DEFAULT_PALETTE = 15,
		SYSTEM_FIXED_FONT = 16,
		DEFAULT_GUI_FONT = 17,
		DC_BRUSH = 18,
		DC_PEN = 19,
	}

	//=====================================================================
	// This DLL imported function gets the font used by the specified HFONT
	// This function comes from gdi32.dll.
	[DllImport("gdi32.dll")]
	public static extern IntPtr GetObject(IntPtr hgdiobj, int cbBuffer, IntPtr lpvObject);


	/// <summary>
	/// Flag for SetTextAlign that makes the text reference point the right edge of the bounding
	/// rectangle.
	/// </summary>
	public const int TA_RIGHT = 2;
	//=====================================================================
	// This DLL imported function selects an object into a device context
	// This function comes from gdi32.dll.
	[DllImport("gdi32.dll", EntryPoint = "SelectObject", SetLastError = true, ExactSpelling = true)]
	public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

	//=====================================================================
	// This DLL imported function sets the text flags of the specified device
	// context
	// This function comes from gdi32.dll.
	[DllImport("gdi32.dll")]
	public static extern uint SetTextAlign(IntPtr hdc, uint fMode);

	//=====================================================================
	// This DLL imported function sets the color for the specified device context
	// This function comes from gdi32.dll.
	[DllImport("gdi32.dll")]
	public static extern uint SetTextColor(IntPtr hdc, int crColor);

	// Constants used for SetBkMode() parameters
	public const int TRANSPARENT = 1;
	/// <summary>
	/// With OPAQUE the background color fills behind drawn text; with TRANSPARENT the existing
	/// background shows through.
	/// </summary>
	public const int OPAQUE = 2;

	//=====================================================================
	// This DLL imported function sets the background mix mode of the specified
	// device context. The background mix mode is used with text, hatched brushes,
	// and pen styles that are not solid lines. You can set the mix mode to
	// transparent or opaque.
	// This function comes from gdi32.dll.
	[DllImport("gdi32.dll")]
	public static extern int SetBkMode(IntPtr hdc, int iBkMode);

	//=====================================================================
	// This DLL imported function creates a logical brush that has the specified solid color.
	[DllImport("gdi32.dll", EntryPoint = "CreateSolidBrush")]
	public static extern IntPtr CreateSolidBrush(int crColor);

	//=====================================================================
	// This DLL imported function deletes a logical pen, brush, font, bitmap, region,
	// or palette, freeing all system resources associated with the object. After the
	// object is deleted, the specified handle is no longer valid.
	[DllImport("gdi32.dll")]
	public static extern bool DeleteObject(IntPtr hObject);

	//=====================================================================
	// This DLL imported function excludes the specified rectangle from the
	// clipping region of the specified device context.
	[DllImport("gdi32.dll")]
	public static extern int ExcludeClipRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

	//=====================================================================
	// This DLL imported function creates a rectangular region.
	[DllImport("gdi32.dll")]
	public static extern IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

	//=====================================================================
	// This DLL imported function creates a rectangular region.
	[DllImport("gdi32.dll")]
	public static extern IntPtr CreateRectRgnIndirect([In]ref RECT lprc);

	//=====================================================================
	// This DLL imported function combines the specified rectangular region 
	// with the current clipping region of the specified device context.
	[DllImport("gdi32.dll")]
	public static extern int ExtSelectClipRgn(IntPtr hdc, IntPtr hrgn, int fnMode);


	//=====================================================================
	// This DLL imported function selects the specified region as the
	// current clipping region of the specified device context.
	[DllImport("gdi32.dll")]
	public static extern int SelectClipRgn(IntPtr hdc, IntPtr hrgn);

	//=====================================================================
	// This DLL imported function gets the specified rectangular region 
	// current clipping region of the specified device context.
	[DllImport("gdi32.dll")]
	public static extern int GetClipRgn(IntPtr hdc, IntPtr hrgn);

	//=====================================================================
	// This DLL imported function retrieves one of the predefined stock pens,
	// brushes, palettes, or fonts. User API DestroyIcon and CopyIcon fail when
	// used with stock icons.
	[DllImport("gdi32.dll")]
	public static extern IntPtr GetStockObject(StockObjects o);

	//=====================================================================
	// This DLL imported function draws a rectangle in the style used to
	// indicate that the rectangle has the focus.
	[DllImport("user32.dll")]
	public static extern bool DrawFocusRect(IntPtr hdc, [In]ref RECT lprc);

	//=====================================================================
	// This DLL imported function draws a border around the specified
	// rectangle by using the specified brush.
	[DllImport("user32.dll")]
	public static extern int FrameRect(IntPtr hdc, [In]ref RECT lprc, IntPtr hbr);

	//=====================================================================
	// This DLL imported function increases the width and height of the specified
	// rect. The widths and heights must be greater than 0 and can be a negative
	// number. A negative number gives a smaller rectangle.
	[DllImport("user32.dll")]
	public static extern bool InflateRect(ref RECT lprc, int dx, int dy);

	//=====================================================================
	// This DLL imported function fills a rectangle by using the specified brush.
	[DllImport("user32.dll")]
	public static extern int FillRect(IntPtr hdc, [In]ref RECT lprc, IntPtr hbr);

	/// <summary>
	/// Reads the LOGFONT behind an HFONT into a managed struct through an unmanaged buffer of
	/// LOGFONT size. The return is GetObject's byte count, zero on failure.
	/// </summary>
	public static IntPtr GetLogFont(IntPtr hFont, out LOGFONT lf)
	{
		// Prepare the data
		IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LOGFONT)));
		// Get the logical font data
		IntPtr ret = Gdi32.GetObject(hFont, Marshal.SizeOf(typeof(LOGFONT)), buffer);
		// Copy it
		lf = (LOGFONT)Marshal.PtrToStructure(buffer, typeof(LOGFONT));
		// Get rid of it
		Marshal.FreeHGlobal(buffer);
		// The buffer is already freed here; lf is a managed copy and stays valid.
		return ret;
	}
}
