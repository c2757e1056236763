using System;
using System.Text;
using System.Collections.Generic;

using Bridarix.EditBox;
using RentaZo.Common;

namespace Bridarix.EditBox
{
	//==========================================================================
	/// <summary>
	/// SegmentConverter statikbol Segment es EditContent objektumok konverzios
	/// muveleteit vegzi
	/// </summary>
	public class SegmentConverter
	{
		/// <summary>
		/// Visszater a highlight-ok alapjan egy tombbel, ahanyadik elem ebbol a
		/// tombbol null, az jelzi ahhoz a karakterhez / tag-hoz tartozik.
		/// Ha nem null, akkor szoveget tartalmaz(kinyerheto belole
		/// (HL)HLarray[pos]
		/// </summary>
		/// <param name="s"></param>
		/// <param name="creatorTypeNames"></param>
		/// <returns></returns>
		public static HL[] GetHLArray(Segment s, List<string> creatorTypeNames)
		{
			// One slot per text character, all null at first. A character covered by a selected
			// highlight gets an HL holding the creator's text.
			List<HL> hlArray = new List<HL>(new HL[s.Text.Length]);

			if (s.HighLights != null)
			{
				foreach (HighLight hl in s.HighLights)
				{
					// Only highlights whose creator type name is in creatorTypeNames are marked.
					// On overlapping characters a later highlight overwrites an earlier one.
					if (creatorTypeNames.Contains(hl.creator.GetCreatorObject().GetType().Name))
					{
						for (int i = hl.Start; i != hl.Start + hl.Length; i++)
						{
							string text = "";
							if (hl.creator != null && hl.creator.GetCreatorObject() != null && hl.creator.GetCreatorObject().GetText2 != null && hl.creator.GetCreatorObject().GetText2.Text != null)
							{
								text = hl.creator.GetCreatorObject().GetText2.Text;
							}
							hlArray[i] = new HL(text);
						}
					}
				}
			}

			{
				// Next, the tags are applied
				List<int> tagPositions = new List<int>();
				foreach (Tag t in s.Tags)
					tagPositions.Add(t.pos);
				// it is easier to walk through the string if we have
				// the beginnings in increasing order
				tagPositions.Sort();
				// The tags are placed here.
				// Why backwards?
				// if we place them forwards, then every time we insert a
				// new placeholder, the index numbering of the remaining places is changed
				// But if we insert them backwards, it is safe to insert anywhere
				for (int i = tagPositions.Count - 1; i >= 0; i--)
				{
					// Each tag adds one null slot, so the result has Text.Length + Tags.Count
					// entries. Example: text "ab" with a tag at 1 gives [slot a, null, slot b].
					hlArray.Insert(tagPositions[i], null);
				}
			}
			return hlArray.ToArray();
		}

		#region Conversions between Positions
		//---------------------------------------------------------------------
		/// <summary>
		/// Visszater a content objektumban levo kurzorpozicional az odamutato
		/// segment objektumban levo pontos hely, a TAG-ekkel egyutt
		/// </summary>
		/// <param name="cont"></param>
		/// <param name="contPos"></param>
		/// <returns></returns>
		public static int ContentPos2TextPos(EditContent cont, int contPos)
		{
			int s_pos = 0;
			// Counts the non-placeholder characters before contPos, so contPos must not exceed
			// cont.Text.Length. Example: content "a", placeholder, "b" with contPos 3 gives 2.
			for (int i = 0; i != contPos; i++)
			{
				if (!EditContent.IsPlaceholder(cont.Text[i]))
					s_pos++;
			}
			return s_pos;
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Visszater a segment pozicional hanyadik indexu karaktert mutatja
		/// (tehat a tag-eket nem ertelmezi)
		/// </summary>
		/// <param name="s"></param>
		/// <param name="segPos"></param>
		/// <returns></returns>
		public static int SegmentPos2SelStart(Segment s, int segPos, bool includePrecedingTags)
		{
			int i = 0;
			int tagI = 0;

			int newPos = 0;
			// Walks characters and tags together; each counted tag takes one editor position.
			// Example: text "abc" with a tag at 1 and segPos 1: includePrecedingTags true gives 1
			// (before the tag), false gives 2 (after it).
			while (i <= segPos)
			{
				// SegmentPart tags without a following object take no editor position, matching
				// Segment2Content, which makes no placeholder for them.
				if (s.Tags != null && tagI < s.Tags.Count && s.Tags[tagI] is SegmentPart && !(s.Tags[tagI] as SegmentPart).HasFollowingObject)
				{
					// There is a special case: when a SegmentPart tag has no following object, it should be omitted.
					// We will then look for the next tag.
					tagI++;
				}
				else if (i == segPos && !includePrecedingTags && s.Tags != null && tagI < s.Tags.Count && s.Tags[tagI].pos == i)
				{
					// This is the case when we want to count tags before this segment position
					// but there is a tag at the position of the segment position and
					// the caret is before this tag.
					// We will place the caret before the tag then.
					tagI++;
					newPos++;
				}
				else if (i == segPos)
				{
					// otherwise, in this moment, we are at the right place
					break;
				}
				else if (s.Tags != null && tagI < s.Tags.Count && s.Tags[tagI].pos == i)
				{
					// if the next tag is here, count its length, too
					tagI++;
					newPos++;
				}
				else
				{
					// If none of these is the case, just increase to the next character
					// in the segment object.
					i++;
					newPos++;
				}
			}
			return newPos;
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Visszater a segment pozicional hanyadik indexu karaktert mutatja
		/// (tehat a tag-eket nem ertelmezi)
		/// </summary>
		/// <param name="s"></param>
		/// <param name="segPos"></param>
		/// <returns></returns>
		public static int SegmentPos2SelEnd(Segment s, int segPos, bool includeFollowingTags)
		{
			// Same walk with the flag inverted, so includeFollowingTags true puts the end after a
			// tag sitting at segPos.
			return SegmentPos2SelStart(s, segPos, !includeFollowingTags);
		}
		#endregion

		#region Konverzio primitivekkel
		//---------------------------------------------------------------------
		public static EditContent Segment2Content(Segment s)
		{
			//tag-ek
			List<EbTag> tags = new List<EbTag>();
			if (s.Tags != null)
			{
				for (int i = 0; i < s.Tags.Count; i++)
				{
					if (s.Tags[i] is SegmentPart)
					{
						// A SegmentPart becomes a position-only placeholder only if it has a
						// following object and is not the last tag. Other SegmentParts get no
						// editor slot.
						if (i != s.Tags.Count - 1 && (s.Tags[i] as SegmentPart).HasFollowingObject)
						{
							tags.Add(new EbTag(s.Tags[i].pos));
						}
					}
					else
					{
						// Every other tag keeps its ITag data inside the EbTag.
						tags.Add(new EbTag(s.Tags[i] as ITag));
					}
				}
			}
			//betuformatok
			Uniscribe.Attr[] cAttr = new Uniscribe.Attr[s.Text.Length];
			for (int i = 0; i != s.Text.Length; i++)
			{
				cAttr[i] = Uniscribe.Attr.Default();
			}
			foreach (CharFormat cf in s.CharFormats)
			{
				if (cf.FormatType == CharFormatType.Bold)
				{
					// Start to Start+Length-1 must lie within the text, or the array index throws.
					for (int i = cf.Start; i != cf.Start + cf.Length; i++)
						cAttr[i].bold = true;
				}
				else if (cf.FormatType == CharFormatType.Italics)
				{
					for (int i = cf.Start; i != cf.Start + cf.Length; i++)
						cAttr[i].italic = true;
				}
				else if (cf.FormatType == CharFormatType.Underline)
				{
					for (int i = cf.Start; i != cf.Start + cf.Length; i++)
						cAttr[i].underline = true;
				}
			}
			//szovegirany beallitasok
			for (int i = 0; i != s.Text.Length; i++)
				cAttr[i].fRTL = false;
			// RTL runs are applied only under Enforce. Otherwise every character keeps fRTL and
			// fRTLForce false, and the runs are ignored.
			if (s.RTLIndication == Segment.RTLIndicationOptions.Enforce)
			{
				for (int i = 0; i != s.Text.Length; i++)
					cAttr[i].fRTLForce = true;
				foreach (RightToLeftRun rtl in s.RightToLeftRuns)
				{
					for (int i = rtl.Start; i != rtl.Start + rtl.Length; i++)
						cAttr[i].fRTL = true;
				}
			}
			else
			{
				for (int i = 0; i != s.Text.Length; i++)
					cAttr[i].fRTLForce = false;
			}

			//spell hibak
			if (s.SpellingErrors != null)
			{
				foreach (SpellingErrorInText sp in s.SpellingErrors)
				{
					for (int i = sp.Start; i != sp.Start + sp.Length; i++)
						cAttr[i].curly = true;
				}
			}

			return new EditContent(s.Text, cAttr, tags.ToArray(), false);
		}

		public static Segment Content2Segment(EditContent c)
		{
			Segment s = new Segment();
			StringBuilder text;
			List<Uniscribe.Attr> attrs;
			List<EbTag> tags;
			c.GetPureData(out text, out attrs, out tags);
			s.Text = text.ToString();
			// Tags are rebuilt only from the editor tags.
			s.Tags.Clear();
			foreach (EbTag tag in tags)
			{
				if (tag.TagData == null)
				{
					// A data-less EbTag stands for a segment part boundary. HasFollowingObject is
					// set so that Segment2Content turns it back into a placeholder.
					SegmentPart tp = new SegmentPart();
					tp.pos = tag.Pos;
					tp.HasFollowingObject = true;
					s.AddTag(tp);
				}
				else
				{
					// Cloned so the Segment and the editor content do not share tag objects.
					ITag t = tag.TagData.Clone();
					t.pos = tag.Pos;
					s.AddTag(t);
				}
			}

			{
				// We add the closing part tag
				SegmentPart lastPart = new SegmentPart();
				// A closing SegmentPart is always added at the end of the text. Segment2Content
				// never makes a placeholder from the last tag, so a round trip keeps the
				// placeholder count unchanged.
				lastPart.pos = s.Text.Length;
				s.AddTag(lastPart);


				// At the end, we should use the list of attributes to create
				// other attributes like character formats, hyperlinks, spell checks
				s.CharFormats = getCharFormats(attrs);
				{
					List<RightToLeftRun> rtlruns = new List<RightToLeftRun>();
					int rtlstart = -1;
					// Collects maximal runs of fRTL characters. Example: flags 0,1,1,0,1 give runs
					// (1,2) and (4,1).
					for (int i = 0; i != attrs.Count; i++)
					{
						if (attrs[i].fRTL && rtlstart == -1)
							rtlstart = i;
						else if (!attrs[i].fRTL && rtlstart != -1)
						{
							rtlruns.Add(new RightToLeftRun(rtlstart, i - rtlstart));
							rtlstart = -1;
						}
					}
					// A run reaching the last character is closed here.
					if (rtlstart != -1)
						rtlruns.Add(new RightToLeftRun(rtlstart, attrs.Count - rtlstart));
					s.RightToLeftRuns = rtlruns.ToArray();
					// Always Enforce, so Segment2Content reapplies these runs.
					s.RTLIndication = Segment.RTLIndicationOptions.Enforce;
				}
				{
					List<SpellingErrorInText> spellErrors = new List<SpellingErrorInText>();
					int spellstart = -1;
					for (int i = 0; i != attrs.Count; i++)
					{
						if (attrs[i].curly && spellstart == -1)
							spellstart = i;
						else if (!attrs[i].curly && spellstart != -1)
						{
							spellErrors.Add(new SpellingErrorInText(spellstart, i - spellstart));
							spellstart = -1;
						}
					}
					// A spelling error reaching the end of the text is closed here.
					if (spellstart != -1)
						spellErrors.Add(new SpellingErrorInText(spellstart, attrs.Count - spellstart));

					s.SpellingErrors = spellErrors.ToArray();
				}
			}
			return s;
		}

		/// <summary>
		/// Turns the per-character bold, italic and underline flags into maximal runs of each type.
		/// Example: bold on 0..2 and italic on 1 give Bold(0,3) and Italics(1,1).
		/// </summary>
		private static CharFormat[] getCharFormats(List<Uniscribe.Attr> attrs)
		{
			List<CharFormat> formats = new List<CharFormat>();

			//redukalni a formatokat running-ra
			CharFormat boldcf = new CharFormat();
			boldcf.Start = -1;
			boldcf.Length = 0;
			boldcf.FormatType = CharFormatType.Bold;
			CharFormat italiccf = new CharFormat();
			italiccf.Start = -1;
			italiccf.Length = 0;
			italiccf.FormatType = CharFormatType.Italics;
			CharFormat underlinecf = new CharFormat();
			underlinecf.Start = -1;
			underlinecf.Length = 0;
			underlinecf.FormatType = CharFormatType.Underline;
			for (int i = 0; i != attrs.Count; i++)
			{

				if (attrs[i].bold)
				{
					if (boldcf.Start == -1)
					{
						boldcf = new CharFormat();
						boldcf.FormatType = CharFormatType.Bold;
						boldcf.Start = i;
						boldcf.Length = 1;
					}
					else
						boldcf.Length++;
				}
				else
				{
					if (boldcf.Start != -1)
					{
						formats.Add(boldcf);
						boldcf.Start = -1;
					}
				}


				if (attrs[i].italic)
				{
					if (italiccf.Start == -1)
					{
						italiccf = new CharFormat();
						italiccf.FormatType = CharFormatType.Italics;
						italiccf.Start = i;
						italiccf.Length = 1;
					}
					else
						italiccf.Length++;
				}
				else
				{
					if (italiccf.Start != -1)
					{
						formats.Add(italiccf);
						italiccf.Start = -1;
					}
				}
				if (attrs[i].underline)
				{
					if (underlinecf.Start == -1)
					{
						underlinecf = new CharFormat();
						underlinecf.FormatType = CharFormatType.Underline;
						underlinecf.Start = i;
						underlinecf.Length = 1;
					}
					else
						underlinecf.Length++;
				}
				else
				{
					if (underlinecf.Start != -1)
					{
						formats.Add(underlinecf);
						underlinecf.Start = -1;
					}
				}
			}
			if (boldcf.Start != -1)
				formats.Add(boldcf);
			if (italiccf.Start != -1)
				formats.Add(italiccf);
			if (underlinecf.Start != -1)
				formats.Add(underlinecf);

			// Orders by Start, then Length. Runs of different types with equal Start and Length
			// compare equal, and List.Sort is unstable, so their order is not fixed.
			formats.Sort(delegate(CharFormat lhs, CharFormat rhs)
			{
				if (lhs.Start < rhs.Start)
					return -1;
				if (lhs.Start == rhs.Start && lhs.Length < rhs.Length)
					return -1;
				if (lhs.Start == rhs.Start && lhs.Length == rhs.Length)
					return 0;
				return 1;
			});

			return formats.ToArray();
		}
		#endregion
	}
}
