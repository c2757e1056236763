using System;
using System.Drawing;

/// <summary>
/// Wraps the Win32 caret for one window. Position and visibility are kept here so they can be
/// reapplied when the caret is created again.
/// </summary>
public class Caret
{
	#region Constants
	internal const int CARETXOFFSET = 0;
	internal const int CARETYOFFSET = 1;

	private const int CARETWITHDIVIDER = 16;
	private const int CARETHEIGHTOFFSET = -2;
	private const int CARETDNDWIDTHOFFSET = 2;
	#endregion

	#region Private fields
	// Location
	private int _x, _y;

	// Visible or no?
	private bool _visible;

	// Handle of the window which owns this caret
	private IntPtr _hwnd;

	// Shows whether the visible function has been cumulated
	private bool _visCum;
	#endregion



	#region Constructor and destructor(s)
	public Caret()
	{
		_hwnd = IntPtr.Zero;
		_visible = false;
		_visCum = false;
		_x = _y = Caret.CARETXOFFSET;
	}
	#endregion

	#region Visibility of the caret
	//=======================================================================
	/// <summary>
	/// Lathatatlanna teszi a caretot (ha van hwnd neki)
	/// </summary>
	public void _HideCaret()
	{
		// Win32 hide and show calls accumulate. _visCum makes each take effect at most once, so
		// one show undoes any number of hides.
		if (_visCum)
		{
			Win32Caret.HideCaret(_hwnd);
			_visCum = false;		// nem felhalmozodo a lathatatlanna tevesek ereje
		}
	}

	//=======================================================================
	/// <summary>
	/// Lathatova teszi a caretot (ha van hwnd neki)
	/// </summary>
	public void _ShowCaret()
	{
		if (!_visCum)
		{
			Win32Caret.ShowCaret(_hwnd);
			_visCum = true;		// nem felhalmozodo a lathatova tevesek ereje
		}
	}

	//=======================================================================
	public void Create(IntPtr hwnd, int lineHeight)
	{
		if (_hwnd != hwnd)
		{
			// Change the hwnd
			_hwnd = hwnd;
			// Width is lineHeight/16 and height lineHeight-2. Example: lineHeight 32 gives a 2x30
			// caret. Below 16 the width is 0, which Windows replaces with the system border width.
			Win32Caret.CreateCaret(_hwnd, IntPtr.Zero, lineHeight / CARETWITHDIVIDER, lineHeight + CARETHEIGHTOFFSET);
			// A newly created Win32 caret is hidden, so the flag is reset before the visibility is
			// reapplied.
			_visCum = false;
		}

		//visible or no?
		if (_visible)
			_ShowCaret();
		else
			_HideCaret();


		Win32Caret.SetCaretPos(_x, _y);
	}

	//=======================================================================
	public void CreateDND(IntPtr hwnd, int lineHeight)
	{
		if (_hwnd != hwnd)
		{
			// Change the hwnd
			_hwnd = hwnd;
			// The drag-and-drop caret is 2 pixels wider; lineHeight 32 gives 4x30. With an
			// unchanged hwnd no caret is created, and the earlier width stays.
			Win32Caret.CreateCaret(_hwnd, IntPtr.Zero, lineHeight / CARETWITHDIVIDER + CARETDNDWIDTHOFFSET, lineHeight + CARETHEIGHTOFFSET);
			_visCum = false;
		}

		//visible or no?
		if (_visible)
			_ShowCaret();
		else
			_HideCaret();


		Win32Caret.SetCaretPos(_x, _y);
	}

	//=======================================================================
	// Destroy the caret if it exists
	public void Kill()
	{
		if (_hwnd != IntPtr.Zero)
		{
			_hwnd = IntPtr.Zero;
			Win32Caret.DestroyCaret();
		}
	}

	//=======================================================================
	// Destroy everything
	public void Dispose()
	{
		Kill();
		_x = _y = 0;
		_visible = false;
	}

	//=======================================================================
	~Caret()
	{
		Dispose();
	}

	//=======================================================================
	public void Show(bool show)
	{
		_visible = show;
		// Without a window only the wanted state is stored; Create applies it later.
		if (_hwnd != IntPtr.Zero)
		{
			if (_visible)
				_ShowCaret();
			else
				_HideCaret();
		}
	}

	//=======================================================================
	public void Show()
	{
		Show(true);
	}

	//=======================================================================
	public void Hide()
	{
		Show(false);
	}
	#endregion

	#region Location
	//=======================================================================
	public void SetPos(int x, int y)
	{
		// Stored coordinates include the offsets (y one pixel lower), and GetPos returns them as
		// stored.
		_x = x + Caret.CARETXOFFSET;
		_y = y + Caret.CARETYOFFSET;
		if (_hwnd != IntPtr.Zero)
			Win32Caret.SetCaretPos(_x, _y);
	}

	//=======================================================================
	public void GetPos(out int x, out int y)
	{
		if (_hwnd != IntPtr.Zero)
		{
			Point p;
			Win32Caret.GetCaretPos(out p);
		}
		x = _x;
		y = _y;
	}
	#endregion

	#region Accessors
	public bool On
	{
		get
		{
			return (_hwnd != IntPtr.Zero);
		}
	}
	#endregion
}
