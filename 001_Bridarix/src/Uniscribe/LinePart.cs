namespace Uniscribe
{
	/// <summary>
	/// One laid-out piece of a line: a span of glyphs, its pixel extent, its height and where it
	/// sits in the editor.
	/// </summary>
	internal struct LinePart
	{
		// intervallum a glifusok tombjeben. az end nem inkluziv.
		internal uint _gstart, _gend;

		/// <summary>
		/// Both spans are half-open. The end values are not part of the span.
		/// </summary>
		internal int _xstart, _xend; // pixel intervallum a vonalban. szintén nem inkluziv végű.

		int _height; // a part magassága.

		int _x, _y; // relatív a szerkesztő vonalbeosztásához képest.

		/// <summary>
		/// Position starts at 0,0. X and Y are set separately through their setters.
		/// </summary>
		public LinePart(uint gstart, uint gend, int xstart, int xend,
			int height)
		{
			_x = _y = 0;

			_gstart = gstart;
			_gend = gend;
			_xstart = xstart;
			_xend = xend;
			_height = height;
		}

		public int Width
		{
			// The end is exclusive, so no +1 is needed. For example, xstart 10 and xend 25 give a
			// width of 15.
			get { return _xend - _xstart; }
		}

		public int Height { get { return _height; } }

		public int X { get { return _x; } set { _x = value; } }
		public int Y { get { return _y; } set { _y = value; } }
	}

	

}
