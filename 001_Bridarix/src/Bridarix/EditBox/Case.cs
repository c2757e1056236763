/*
 * Detects the letter-case pattern of an EditContent's text once, in the constructor, and then
 * produces the next pattern on request. The constructor picks a State by scanning the text against
 * the per-character word-stop array. Toggle steps through _NextState from that State, rewriting a
 * copy of the text until it actually changes.
 */
using System;
using System.Text;

namespace Bridarix.EditBox {
  public class Case {
    public enum State { mixed, allcaps, nocaps, wordcaps, firstcap }

    State _state;
    EditContent _content;
    bool[] _wordStops;
    int _startNonWS, _endNonWS;
    bool _multiword;

    /// <summary>
    /// wordStops needs at least one entry per character of the text; _multiword counts only
    /// whitespace between the first and last non-whitespace characters.
    /// </summary>
    public Case(EditContent content, bool[] wordStops) {
      _content = content;
      _wordStops = wordStops;
      _multiword = false;
      _startNonWS = content.Text.Length - content.Text.TrimStart().Length;
      _endNonWS = content.Text.TrimEnd().Length;

      _state = State.mixed;
      bool firstCap = true, letterCap = true, allCaps = true, notCaps = true;
      for (int i = 0; i < content.Text.Length; ++i) {
        char c = content.Text[i];
        _multiword = _multiword || (i >= _startNonWS && i < _endNonWS && Char.IsWhiteSpace(c));
        if (Char.IsLower(c)) allCaps = false;
        if (Char.IsUpper(c)) notCaps = false;
        if (_wordStops[i] && Char.IsLower(c) || !_wordStops[i] && Char.IsUpper(c)) letterCap = false;
        if (i == _startNonWS && i != _endNonWS && (!_wordStops[i] || Char.IsLower(c)) || (i != _startNonWS || i == _endNonWS) && Char.IsUpper(c)) firstCap = false;
        
      }

      // Later checks override earlier ones, so the priority is nocaps, wordcaps, firstcap,
      // allcaps: 'Hello world' with stops at 0 and 6 fails wordcaps and becomes firstcap, while
      // 'Hello' alone passes both and becomes wordcaps.
      if (allCaps) _state = State.allcaps; 
      if (firstCap) _state = State.firstcap;
      if (letterCap) _state = State.wordcaps;
      if (notCaps) _state = State.nocaps;
    }

    /// <summary>
    /// The text can't be modified (returns a modified copy)
    /// </summary>
    public EditContent Toggle() {
      State st = _state;
      StringBuilder sb = new StringBuilder(_content.Text);
      // Each pass recases every character, so reusing sb across passes does not mix forms; the
      // loop ends when the text changes or the cycle is back at the starting state.
      do {
        st = _NextState(st);
        for (int i = 0; i < _content.Text.Length; ++i) {
          switch (st) {
              case State.allcaps: 
                sb[i] = Char.ToUpper(sb[i]);
                break;
              case State.nocaps:
                sb[i] = Char.ToLower(sb[i]);
                break;
              case State.firstcap:
                sb[i] = i == _startNonWS && i != _endNonWS && _wordStops[i] ? Char.ToUpper(sb[i]) : Char.ToLower(sb[i]);
                break;
              case State.wordcaps:
                sb[i] = _wordStops[i] ? Char.ToUpper(sb[i]) : Char.ToLower(sb[i]);
                break;
          }
        }
      } while (sb.ToString() == _content.Text && st != _state);  // if it did not change the text, we need to go further
      return new EditContent(sb.ToString(), _content.Attrs, _content.Tags, true);
    }

    /// <summary>
    /// The cycle runs nocaps, firstcap (only for multiword text), wordcaps, allcaps, then nocaps
    /// again; mixed enters at nocaps, so Toggle never produces it.
    /// </summary>
    public State _NextState(State state) {
      switch (state) {
          case State.mixed: return State.nocaps;
          case State.allcaps: return State.nocaps;
          case State.firstcap: return State.wordcaps;
          case State.nocaps: return _multiword ? State.firstcap : State.wordcaps;
          case State.wordcaps: return State.allcaps;
      }
      return State.nocaps;
    }

  }
}
