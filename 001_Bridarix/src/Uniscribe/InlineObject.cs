using System;
using System.Drawing;
using Bridarix.EditBox;

namespace Uniscribe
{
	/// <summary>
	/// An object that stands in the text as one placeholder character (U+FFFC) at Pos and is drawn
	/// as an image. The image is made for a font and a height by CreateImage and drawn again with the
	/// same font and height by ReCreateImage, e.g. when the colours or the number change.
	/// </summary>
	[Serializable]
	public abstract class InlineObject : ICloneable
	{
		/// <summary>
		/// Position of the placeholder in the text.
		/// </summary>
		public int Pos;

		/// <summary>
		/// Number shown on numbered objects; Render counts them 1, 2, 3 in text order.
		/// </summary>
		public int QIX;

		[NonSerialized] Bitmap _image;
		[NonSerialized] Font _font;
		[NonSerialized] int _height;

		/// <summary>
		/// Whether the object takes part in the numbering (QIX).
		/// </summary>
		public abstract bool Numbered { get; }

		/// <summary>
		/// Null until CreateImage has run.
		/// </summary>
		public Image Image { get { return _image; } }

		/// <summary>
		/// Whether an image exists for this font and height.
		/// </summary>
		public bool HasImage(Font font, int height)
		{
			return _image != null && object.ReferenceEquals(font, _font) && height == _height;
		}

		public void CreateImage(Font font, int height, EditBoxOptions options)
		{
			_font = font;
			_height = height;
			ReCreateImage(options);
		}

		/// <summary>
		/// Draws the image again with the font and height of the last CreateImage; does nothing
		/// before it.
		/// </summary>
		public void ReCreateImage(EditBoxOptions options)
		{
			if (_font == null) return;
			Bitmap old = _image;
			_image = DrawImage(_font, _height, options);
			if (old != null) old.Dispose();
		}

		protected abstract Bitmap DrawImage(Font font, int height, EditBoxOptions options);

		/// <summary>
		/// Releases the image; the next CreateImage makes a new one.
		/// </summary>
		public void DisposeImage()
		{
			if (_image != null) _image.Dispose();
			_image = null;
		}

		/// <summary>
		/// The clone has no image of its own until CreateImage runs for it.
		/// </summary>
		public virtual object Clone()
		{
			InlineObject ret = (InlineObject)MemberwiseClone();
			ret._image = null;
			ret._font = null;
			return ret;
		}
	}
}
