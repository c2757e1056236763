using System;
using System.Drawing;

namespace Uniscribe
{
	/// <summary>
	/// One display font with its Uniscribe script cache. The Font is the caller's and is not
	/// disposed here; Dispose frees the cache and the GDI font handle.
	/// </summary>
	internal class UniscribeFont : IDisposable
	{
		public Font font;
		/// <summary>
		/// SCRIPT_CACHE of this font, filled by the first ScriptShape or ScriptPlace that gets a
		/// device context, and reused by every later call for this font.
		/// </summary>
		internal IntPtr cache = IntPtr.Zero;

		IntPtr _hfont = IntPtr.Zero;
		Bitmap _bmp;
		Graphics _g;

		public UniscribeFont(Font font)
		{
			this.font = font;
		}

		/// <summary>
		/// Height of a line in pixels.
		/// </summary>
		public int LineHeight()
		{
			return font.Height;
		}

		/// <summary>
		/// Runs call with a measuring device context that has this font selected, for the
		/// Uniscribe calls that answer E_PENDING without one.
		/// </summary>
		internal IntPtr WithDC(Func<IntPtr, IntPtr> call)
		{
			if (_g == null)
			{
				_bmp = new Bitmap(1, 1);
				_g = Graphics.FromImage(_bmp);
			}
			if (_hfont == IntPtr.Zero) _hfont = font.ToHfont();
			IntPtr hdc = _g.GetHdc();
			try
			{
				IntPtr old = Gdi32.SelectObject(hdc, _hfont);
				IntPtr hr = call(hdc);
				Gdi32.SelectObject(hdc, old);
				return hr;
			}
			finally
			{
				_g.ReleaseHdc(hdc);
			}
		}

		public void Dispose()
		{
			if (cache != IntPtr.Zero) UniScribe.ScriptFreeCache(ref cache);
			cache = IntPtr.Zero;
			if (_hfont != IntPtr.Zero) Gdi32.DeleteObject(_hfont);
			_hfont = IntPtr.Zero;
			if (_g != null) _g.Dispose();
			if (_bmp != null) _bmp.Dispose();
			_g = null;
			_bmp = null;
		}
	}
}
