/*
 * Stores edit-box text in a combined form: each inline tag occupies one U+FFFC placeholder
 * character with its own attribute entry, and its Pos is the placeholder's index. Constructors
 * given combined false insert the placeholders into pure text. GetPureData reverses this, while
 * the display and lookup members read the combined form directly.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Uniscribe;
using RentaZo.Common;
using Attr = Uniscribe.Attr;

namespace Bridarix.EditBox {
  /// <summary>
  /// Not thread-safe
  /// </summary>
  [Serializable()] 
  public class EditContent: ICloneable {
    const char ob = '\uFFFC';
    StringBuilder _text;
    List<Attr> _attrs;
    List<InlineObject> _tags;
    static List<bool> _RTLDefault(int len, bool v) {
      List<bool> ret = new List<bool>(len);
      for (int i = 0; i < len ; i++) ret.Add(v);
      return ret;
    }

    /// <summary>
    /// combined true means the text already holds the placeholders; null attrs yield default
    /// formatting for every character.
    /// </summary>
    public EditContent(string text, Attr[] attrs, InlineObject[] tags, bool combined) {
      _text = new StringBuilder(text);
      _attrs = attrs != null ? new List<Attr>(attrs) : new List<Attr>(Attr.DefaultFormatting(_text.Length));
      _tags = tags != null ? new List<InlineObject>(tags) : new List<InlineObject>();      
      _Init(combined);
    }
    internal EditContent(StringBuilder text, List<Attr> attrs, List <InlineObject> tags, bool combined) {
      _text = new StringBuilder();
      _text.Append(text);
      _attrs = attrs != null ? new List<Attr>(attrs) : new List<Attr>(Attr.DefaultFormatting(_text.Length));
      _tags = new List<InlineObject>();
      if (tags != null) _tags = new List<InlineObject>(tags);
      _Init(combined);
    }

    public object Clone() {
      StringBuilder text = new StringBuilder(_text.ToString());
      List<Attr> attrs = new List<Attr>(_attrs);
      List<InlineObject> tags = new List<InlineObject>();
      foreach (InlineObject t in _tags) tags.Add(t.Clone() as EbTag);      

      return new EditContent(text, attrs, tags,true);
    }
    public void GetPureData(out StringBuilder text, out List<Attr> attrs, out List<EbTag> tags)
    {
      text = new StringBuilder();
      attrs = new List<Attr>();
      tags = new List<EbTag>();

      if (_tags != null)
        tags = _tags.ConvertAll<EbTag>(delegate(InlineObject e) { return (EbTag)e.Clone(); });
      // Dropping each placeholder also drops its attribute, so attrs keeps one entry per character
      // of the pure text.
      for (int i = 0; i < _text.Length; i++)
      {
        if (_text[i] != ob)
        {
          text.Append(_text[i]);
          attrs.Add(_attrs[i]);
        }
      }
      // Each tag lowers the position of every tag after it by one: tags at 1 and 3 in a#b#c, with
      // # as the placeholder, end at 1 and 2 in abc.
      foreach (EbTag tag in tags)
        foreach (EbTag t in tags)
          if (t.Pos > tag.Pos)
            t.Pos--;

    }

    /// <summary>
    /// Placeholders count, so content holding only a tag is not Empty.
    /// </summary>
    public bool Empty { get { return Text.Length == 0; } }
    public string Text { get { return _text.ToString(); } }

    /// <summary>
    /// العربية mišios
    /// displayed as:  mišios العربية 
    /// </summary>
    public string URDisplayText {
      get {
        StringBuilder disp = new StringBuilder(_text.ToString());        
        // Going from the last tag backwards keeps the positions of earlier tags valid while each
        // placeholder is replaced by longer text, provided tags are stored in position order.
        for (int i = _tags.Count - 1; i >= 0; --i) {
          EbTag tag = _tags[i] as EbTag;
          disp.Remove(tag.Pos, 1);          
          disp.Insert(tag.Pos, tag.URDisplayText);
        } 
        return disp.ToString();
      }
    }
    /// <summary>
    /// For tag splitting, we need spaces instead of the noncharacters.
    /// </summary>
    public string TagSplitText {
      // One space per placeholder keeps the length and every index the same as in Text.
      get { return Text.Replace(ob, ' '); }
    }    
    public Attr[] Attrs { get { return _attrs.ToArray(); } set { _attrs = new List<Attr>(value); } }
    public void ForgetRTLIndication() {
      for (int i = 0; i < _attrs.Count; ++i) {
        Attr attr = _attrs[i];
        attr.fRTLForce = false;
        _attrs[i] = attr;
      }
    }
    public InlineObject[] Tags { get { return _tags.ToArray(); } }

    public static bool IsPlaceholder(char c) {
      return c == ob;
    }
    /// <summary>
    /// Returns what's at this position, or null.
    /// It could be a placeholder with no tag (the end part of a segment) or an itemtag with no tag data.
    /// </summary>
    public RentaZo.Common.Tag GetTagAt(int pos) {
      // pos must lie inside the text; every stored tag is cast to EbTag.
      if (_text[pos] != ob) return null;      
      List<EbTag> tags = _tags.ConvertAll<EbTag>(delegate(InlineObject e) { return (EbTag)e; });
      foreach (EbTag t in tags) {
        if (t.Pos == pos) {
          // A tag without data yields a SegmentPart at the placeholder position.
          if (t.TagData == null) return new SegmentPart() { pos = t.Pos, HasFollowingObject = true};
          ITag tag = t.TagData.Clone() as ITag;
          tag.pos = t.Pos;
          return tag;          
        }
      }
      return null;
    }


    #region Internal

    void _Init( bool combined) {

      // For example, pure abc with tags at 1 and 2 becomes a#b#c with tags at 1 and 3, because
      // each insertion moves every other tag at or after it one place right. The placeholder takes
      // the font of the character before it, or of the first character at position 0.
      if (!combined)  // add empty items into attrs list
        for (int i = 0; i < _tags.Count;++i) {
          _text.Insert(_tags[i].Pos, ob);
          Attr a = Attr.Default();
          if (_attrs.Count>0)
            a.font = _tags[i].Pos != 0 ? _attrs[_tags[i].Pos - 1].font : _attrs[0].font;          
          _attrs.Insert(_tags[i].Pos, a);
          for (int j = 0; j < _tags.Count; ++j) {
            if (j != i && _tags[j].Pos >= _tags[i].Pos)
              _tags[j].Pos++;
          }
        }
    }

    #endregion

  }
}
