/*
 * Plain value types and constants with Win32 layouts. KeyState matches the bits of
 * DragEventArgs.KeyState; the edit box tests its CtrlKey bit to choose between copying and moving
 * a drop.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Bridarix.EditBox;

// A WIN32 specific type mixture
public struct GOffset
{ 
	int du;
	int dv;
}
/// <summary>
/// Flags: several keys and buttons can be set at once, for example Ctrl with the left button gives
/// 9.
/// </summary>
[Flags]
enum KeyState : int
{
	LeftMouse = 1,
	RightMouse = 2,
	ShiftKey = 4,
	CtrlKey = 8,
	MiddleMouse = 16,
	AltKey = 32
}

// win32 data structures

public struct LOGFONT
{
	const int LF_FACESIZE = 32;
	public int lfHeight;
    public int lfWidth;
    public int lfEscapement;
    public int lfOrientation;
    public int lfWeight;
    public byte lfItalic;
    public byte lfUnderline;
    public byte lfStrikeOut;
    public byte lfCharSet;
    public byte lfOutPrecision;
    public byte lfClipPrecision;
    public byte lfQuality;
    public byte lfPitchAndFamily;
    /// <summary>
    /// Marshalled as a fixed inline buffer of 32 characters.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst=LF_FACESIZE)]
    public string lfFaceName;

}
public struct CHARRANGE
{
	public int cpMin;
	public int cpMax;
}

public struct ABC
{
	public int AbcA;
	public uint AbcB;
	public int AbcC;
}
public struct NMHDR {
	public IntPtr hwndFrom;
	public UIntPtr idFrom;
	public uint code;
}
public struct TEXTRANGE {
	public CHARRANGE chrg;
	public IntPtr lpstrText;
}
struct CURSORINFO {
	public int cbSize;
	public int flags;
	public IntPtr hCursor;
	public POINT ptScreenPos;
}
public struct ScriptItem {
	public int /*UPARAM*/ iCharPos;
	public ScriptAnalysis analysis;
};
public struct USPErrors {  // I don't know precisely how to call this
	/// <summary>
	/// unchecked is needed because the hex literal is above int.MaxValue; it is stored as a
	/// negative int.
	/// </summary>
	public const int USP_E_SCRIPT_NOT_IN_FONT = unchecked((int) 0x80040200);
}
