using System;

namespace RentaZo.Common
{
	/// <summary>
	/// Kind of an inline tag: an opening tag, a closing tag or a standalone (empty) one.
	/// </summary>
	public enum ITagType
	{
		Open,
		Close,
		Empty,
	}

	/// <summary>
	/// One attribute of an inline tag. TextHolderSegment is -1 while no segment holds the
	/// attribute's text.
	/// </summary>
	[Serializable]
	public class Attr
	{
		public string Name;
		public string Value;
		public bool Filtered;
		public int TextHolderSegment = -1;

		public Attr Clone()
		{
			return (Attr)MemberwiseClone();
		}
	}

	/// <summary>
	/// Anything that stands at a position of a segment's text: an inline tag or a segment part.
	/// </summary>
	[Serializable]
	public abstract class Tag
	{
		/// <summary>
		/// Position in the segment's text (without tags) the tag stands before.
		/// </summary>
		public int pos;
	}

	/// <summary>
	/// An inline tag of the document with its name, attributes and type.
	/// </summary>
	[Serializable]
	public class ITag : Tag
	{
		public string Name;
		public Attr[] Attributes = new Attr[0];
		public ITagType Type = ITagType.Empty;

		/// <summary>
		/// Deep copy: the attributes are copied too, so the clone can be changed on its own.
		/// </summary>
		public ITag Clone()
		{
			ITag ret = (ITag)MemberwiseClone();
			if (Attributes != null)
			{
				ret.Attributes = new Attr[Attributes.Length];
				for (int i = 0; i < Attributes.Length; ++i)
					ret.Attributes[i] = Attributes[i] == null ? null : Attributes[i].Clone();
			}
			return ret;
		}
	}

	/// <summary>
	/// Boundary of a segment part; HasFollowingObject tells whether an object follows it in the
	/// segment.
	/// </summary>
	[Serializable]
	public class SegmentPart : Tag
	{
		public bool HasFollowingObject;
	}
}
