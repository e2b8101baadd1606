/*
 * Slide text styles whose Font is created lazily and cached. The cache is dropped when the family,
 * size or style changes, and each setter that really changes a value raises Changed. The
 * collection holds a fixed set of styles that can be indexed by number or by slide style name.
 */
using System;
using System.Drawing;
using System.Collections;
 
namespace LANROTOR.Legacy
{
  #region SlideStyle

  public sealed class SlideStyle : ISlideStyle, IDisposable
  {
    internal LANROTOR.Presentations.SlideStyleNames name;
    internal string fontFamilyName = "Arial";
    internal float fontSize         = 18;
    internal FontStyle fontStyle    = FontStyle.Regular;
    internal Color color            = Color.Black;
    internal ContentAlignment align = ContentAlignment.MiddleLeft;
    internal RENVATRA.Documents.LetterCase letterCase = RENVATRA.Documents.LetterCase.Normal;
    /// <summary>
    /// Holds 0.5 inches until GetFont measures the real width.
    /// </summary>
    internal float tagWidth = 0.5F; // inches

    private Font font;

    public LANROTOR.Presentations.SlideStyleNames Name
    {
      get { return name; }
    }

    public string FontFamily
    {
      get { return fontFamilyName; }
      set
      {
        if (fontFamilyName != value)
        {
          // The cache is disposed so that the next GetFont call builds a font with the new value.
          if (font != null)
          {
            font.Dispose();
            font = null;
          }

          fontFamilyName = value;
          OnChanged(EventArgs.Empty);
        }
      }
    }

    public float FontSize
    {
      get { return fontSize; }
      set
      {
        if (fontSize != value)
        {
          if (font != null)
          {
            font.Dispose();
            font = null;
          }

          fontSize = value;
          OnChanged(EventArgs.Empty);
        }
      }
    }

    public FontStyle FontStyle
    {
      get { return fontStyle; }
      set
      {
        if (fontStyle != value)
        {
          if (font != null)
          {
            font.Dispose();
            font = null;
          }

          fontStyle = value;
          OnChanged(EventArgs.Empty);
        }
      }
    }

    public Color Color
    {
      get { return color; }
      set
      {
        if (color != value)
        {
          color = value;
          OnChanged(EventArgs.Empty);
        }
      }
    }
    
    public ContentAlignment Align
    {
      get{ return align; }
      set
      {
        if (align != value)
        {
          align = value;
          OnChanged(EventArgs.Empty);
        }
      }
    }

    public RENVATRA.Documents.LetterCase LetterCase
    {
      get { return letterCase; }
      set
      {
        if (letterCase != value)
        {
          letterCase = value;
          OnChanged(EventArgs.Empty);
        }
      }
    }

    public float TagWidth
    {
      get
      {
        // Forces the measurement so that the width matches the current font.
        GetFont(); // Just in case.
        return tagWidth;
      }
    }

    public Font GetFont()
    {
      if (font == null)
      {
        font = new Font(fontFamilyName, fontSize, fontStyle);
        // The inner GetFont call returns the font that was just cached; the tag width is the width
        // of "000" in inches.
        SizeF textSize = Utilities.MeasureText("000", GetFont(), GraphicsUnit.Inch);
        tagWidth  = textSize.Width;
      }
      return font;
    }

    public event EventHandler Changed;
    private void OnChanged(EventArgs e)
    {
      if (Changed != null)
        Changed(this, e);
    }

    public void Dispose()
    {
      if (font != null)
      {
        font.Dispose();
        font = null;
      }
    }
  }

  public sealed class SlideStyleCollection : IEnumerable
  {
    private SlideStyle[] styles;

    public static readonly int Count = 3;

    public SlideStyleCollection()
    {
      // Every slot is filled with a default style, and their names are left at the enum's default
      // value.
      this.styles = new SlideStyle[Count];
      for (int i = 0; i < Count; i++)
        styles[i] = new SlideStyle();
    }

    public event EventHandler SlideStyleChanged;

    public SlideStyle this[int index]
    {
      get
      {
        // An out-of-range get returns null, while an out-of-range set throws from the array.
        if (index < 0 || index >= Count)
          return null;

        return styles[index];
      }
      set
      {
        // The style's name is stamped from its slot index. Edits made inside a style do not raise
        // SlideStyleChanged.
        value.name = (LANROTOR.Presentations.SlideStyleNames)index;
        styles[index] = value;
        OnSlideStyleChanged(EventArgs.Empty);
      }
    }

    public SlideStyle this[LANROTOR.Presentations.SlideStyleNames index]
    {
      get { return this[(int)index]; }
      set { this[(int)index] = value; }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return styles.GetEnumerator();
    }

    private void OnSlideStyleChanged(EventArgs e)
    {
      if (SlideStyleChanged != null)
        SlideStyleChanged(this, e);
    }
  }

  #endregion
}
