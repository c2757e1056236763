/*
 * Integer rectangle and point structs whose fields are passed by reference to GDI calls such as
 * FillRect.
 */
using System.Drawing;

// win32 RECT and POINT
public struct RECT
{
	public int left;
	public int top;
	public int right;
	public int bottom;

	public RECT(int left, int top, int right, int bottom)
	{
		this.left = left;
		this.top = top;
		this.right = right;
		this.bottom = bottom;
	}

	/// <summary>
	/// Right and Bottom are X + Width and Y + Height, so the edges stay exclusive as in RECT.
	/// </summary>
	public RECT(Rectangle r) : this(r.Left, r.Top, r.Right, r.Bottom)
	{
	}
}

public struct POINT
{
	public int x;
	public int y;
}
