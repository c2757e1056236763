/*
 * Holds display settings for the edit box: style and painter-debug switches packed into one uint
 * through BitField, a color lookup, an appearance-options object and the inline tag display state.
 * GetColor resolves a color in three steps. The UseBackColor slot maps to BackColor, then the
 * appearance options may override, and then a built-in default table fills in, so a color comes
 * back even when no appearance options are set.
 */
namespace Bridarix.EditBox
{
  using System;
  using System.Drawing;
  using System.Collections.Generic;
  using RentaZo.Common;
  public class EditBoxOptions
  {
    /// <summary>
    /// Bits 0 to 4 hold the style and editing switches and bits 16 to 25 the painter debug
    /// switches; every switch starts cleared because the field starts at zero.
    /// </summary>
    uint _flags;
    /// <summary>
    /// Filled only by the constructor; Dictionary.Add throws on a repeated key, so
    /// _InitDefaultColors must not run twice on the same instance.
    /// </summary>
    Dictionary<EditBoxColors, Color> _defaultColors = new Dictionary<EditBoxColors, Color>();
    IAppearanceOptions _ao;
    EditBoxColors _bgColor;
    /// <summary>
    /// Returned by GetColor for the UseBackColor slot; stays Transparent until set.
    /// </summary>
    Color _backColor = Color.Transparent;
    InlineTagShowState _tagState;
    
    

    /// <summary>
    /// The default color table is filled before anything can call GetColor, and inline tags are
    /// shown in normal mode by default.
    /// </summary>
    public EditBoxOptions()
    {
      _InitDefaultColors();
      _tagState = InlineTagShowState.ShowInNormalMode;
    }

    #region Flags

    public bool Bold { get { return BitField.getbit(_flags, 0); } set { BitField.setbit(ref _flags, 0, value); } }
    public bool Italic { get { return BitField.getbit(_flags, 1); } set { BitField.setbit(ref _flags, 1, value); } }
    public bool Underline { get { return BitField.getbit(_flags, 2); } set { BitField.setbit(ref _flags, 2, value); } }
    public uint FontIndex { get { return BitField.getfield(_flags, 0, 3); } set { BitField.setfield(ref _flags, 0, 3, value); } }



    public bool ShowNonPrintable { get { return BitField.getbit(_flags, 3); } set { BitField.setbit(ref _flags, 3, value); } }
    public bool ReadOnly { get { return BitField.getbit(_flags, 4); } set { BitField.setbit(ref _flags, 4, value); } }

    /// <summary>
    /// May be null, in which case GetColor goes straight to the default table.
    /// </summary>
    public IAppearanceOptions AppearanceOptions { get { return _ao; } set { _ao = value; } }
   

    public EditBoxColors BGColor { get { return _bgColor; } set { _bgColor = value; } }
    internal Color BackColor { get { return _backColor; } set { _backColor = value; } }


    /// <summary>
    /// A Transparent answer from the appearance options counts as unset rather than as a real
    /// color, so it never hides the default. A slot found in neither source yields Transparent.
    /// </summary>
    public Color GetColor(EditBoxColors cix)
    {
      if (cix == EditBoxColors.UseBackColor) return BackColor;
      if (_ao != null)
      {
        Color color = _ao.GetColor(cix);
        if (color != Color.Transparent) return color;
      }        
    
      return _defaultColors.ContainsKey(cix) ? _defaultColors[cix] : Color.Transparent;
    }

    /// <summary>
    /// Background0, the selection colors and the text color follow the system theme through
    /// SystemColors; the others are fixed RGB or named colors.
    /// </summary>
    void _InitDefaultColors()
    {
      _defaultColors.Add(EditBoxColors.Background0, SystemColors.Window);
      _defaultColors.Add(EditBoxColors.Background1, Color.FromArgb(200, 235, 255));
      _defaultColors.Add(EditBoxColors.Background2, Color.FromArgb(240, 240, 240));
      _defaultColors.Add(EditBoxColors.Background3, Color.FromArgb(190, 225, 245));
      _defaultColors.Add(EditBoxColors.Background4, Color.FromArgb(192, 255, 192));
      _defaultColors.Add(EditBoxColors.SelBackground, SystemColors.Highlight);
      _defaultColors.Add(EditBoxColors.Highlight1, Color.Red);
      _defaultColors.Add(EditBoxColors.Highlight2, Color.Pink);
      _defaultColors.Add(EditBoxColors.Highlight3, Color.Plum);
      _defaultColors.Add(EditBoxColors.Highlight4, Color.RosyBrown);
      _defaultColors.Add(EditBoxColors.Text, SystemColors.WindowText);
      _defaultColors.Add(EditBoxColors.SelText, SystemColors.HighlightText);
      _defaultColors.Add(EditBoxColors.SegPartText, Color.DarkViolet);


      _defaultColors.Add(EditBoxColors.ITagBackground, Color.FromArgb(150, 160, 195));
      _defaultColors.Add(EditBoxColors.ITagBorder, Color.FromArgb(10, 80, 160));
      _defaultColors.Add(EditBoxColors.ITagText, Color.White);

      _defaultColors.Add(EditBoxColors.SpecialITagBackground, Color.LightGray);
      _defaultColors.Add(EditBoxColors.SpecialITagBorder, Color.Red);
      _defaultColors.Add(EditBoxColors.SpecialITagText, Color.DarkMagenta);

    }

    #endregion
        
    #region Painter debug stuff

    public bool Test { get { return BitField.getbit(_flags, 16); } set { BitField.setbit(ref _flags, 16, value); } }
    public bool ShowItemRectangles { get { return BitField.getbit(_flags, 17); } set { BitField.setbit(ref _flags, 17, value); } }
    public bool ShowUnicodeWS { get { return BitField.getbit(_flags, 18); } set { BitField.setbit(ref _flags, 18, value); } }
    public bool ShowWordBreaks { get { return BitField.getbit(_flags, 19); } set { BitField.setbit(ref _flags, 19, value); } }
    public bool ShowOriginalItemStarts { get { return BitField.getbit(_flags, 20); } set { BitField.setbit(ref _flags, 20, value); } }
    public bool ShowRTLItems { get { return BitField.getbit(_flags, 21); } set { BitField.setbit(ref _flags, 21, value); } }
    public bool ShowBIDILevels { get { return BitField.getbit(_flags, 22); } set { BitField.setbit(ref _flags, 22, value); } }
    public bool ShowCharStops { get { return BitField.getbit(_flags, 23); } set { BitField.setbit(ref _flags, 23, value); } }
    public bool ShowWordStops { get { return BitField.getbit(_flags, 24); } set { BitField.setbit(ref _flags, 24, value); } }
    public bool ShowCJKBreak { get { return BitField.getbit(_flags, 25); } set { BitField.setbit(ref _flags, 25, value); } }
    # endregion

    public InlineTagShowState TagState { get { return _tagState; } set { _tagState = value; } }
    
    

  }
}
