using System;
using System.Collections.Generic;

namespace RentaZo.Common
{
	public enum CharFormatType
	{
		Bold,
		Italics,
		Underline,
	}

	/// <summary>
	/// A run of Length characters from Start with one character format.
	/// </summary>
	[Serializable]
	public struct CharFormat
	{
		public int Start;
		public int Length;
		public CharFormatType FormatType;
	}

	/// <summary>
	/// A run of Length characters from Start written right to left.
	/// </summary>
	[Serializable]
	public struct RightToLeftRun
	{
		public int Start;
		public int Length;

		public RightToLeftRun(int start, int length)
		{
			Start = start;
			Length = length;
		}
	}

	/// <summary>
	/// A misspelt run of Length characters from Start.
	/// </summary>
	[Serializable]
	public struct SpellingErrorInText
	{
		public int Start;
		public int Length;

		public SpellingErrorInText(int start, int length)
		{
			Start = start;
			Length = length;
		}
	}

	/// <summary>
	/// The object that made a highlight, e.g. a term base hit; GetText2 is the text it offers for
	/// the highlighted run (its other-language side).
	/// </summary>
	public interface IHighLightCreatorObject
	{
		Segment GetText2 { get; }
	}

	/// <summary>
	/// What a highlight keeps of its creator.
	/// </summary>
	public interface IHighLightCreator
	{
		IHighLightCreatorObject GetCreatorObject();
	}

	/// <summary>
	/// A highlighted run of Length characters from Start, with its creator.
	/// </summary>
	[Serializable]
	public class HighLight
	{
		public int Start;
		public int Length;
		public IHighLightCreator creator;

		public HighLight(int start, int length, IHighLightCreator creator)
		{
			Start = start;
			Length = length;
			this.creator = creator;
		}
	}

	/// <summary>
	/// A segment of a document: its text without tags, the tags by position, character formats,
	/// right-to-left runs, spelling errors and highlights. Positions count the characters of Text.
	/// </summary>
	[Serializable]
	public class Segment
	{
		/// <summary>
		/// Ignore leaves the direction to the text; Enforce applies RightToLeftRuns.
		/// </summary>
		public enum RTLIndicationOptions
		{
			Ignore,
			Enforce,
		}

		public string Text = "";
		public List<Tag> Tags = new List<Tag>();
		public CharFormat[] CharFormats = new CharFormat[0];
		public RTLIndicationOptions RTLIndication = RTLIndicationOptions.Ignore;
		public RightToLeftRun[] RightToLeftRuns = new RightToLeftRun[0];
		public SpellingErrorInText[] SpellingErrors;
		public HighLight[] HighLights;

		/// <summary>
		/// Keeps Tags ordered by position: the tag goes after the tags at or before its position.
		/// </summary>
		public void AddTag(Tag tag)
		{
			int i = Tags.Count;
			while (i > 0 && Tags[i - 1].pos > tag.pos) i--;
			Tags.Insert(i, tag);
		}
	}
}
