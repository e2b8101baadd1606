using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;

namespace RENVATRA.Documents {
  /// <summary>Displays text in a small caps font</summary>
  [ContentProperty("Text")]
  public class SmallCaps : Span {
    /// <summary>
    /// Starts as an empty string rather than null, so the Equals call in the Text setter never runs
    /// on null.
    /// </summary>
    private string text = "";
    private bool isLoaded = false;
    public bool Destroying = false;
    /// <summary>
    /// Holds only the runs built from lowercase characters; these are the ones that get the reduced
    /// font size.
    /// </summary>
    private List<Run> smallCapsRuns = new List<Run>();

    public SmallCaps() {
      Loaded += SmallCaps_Loaded;
    }

    /// <summary>The text to be displayed in small caps</summary>
    public string Text {
      get { return text; }
      set {
        if (value == null) throw new ArgumentNullException();
        if (!text.Equals(value)) {
          text = value;
          RefreshText(false);
        }
      }
    }

    /// <summary>Updates the displayed text by changing the contents of <b>Inlines</b></summary>
    /// <param name="forceIfNotLoaded">forces application of text even if the object has not been
    ///   loaded; normally we don't do anything until the object is loaded, but occasionally
    ///   (such as if the <see cref="FontSize"/> has changed and we need to update the rendering
    ///   even though we haven't been told we've been loaded yet) we need to update even if the
    ///   object hasn't been loaded yet</param>
    public void RefreshText(bool forceIfNotLoaded) {
      // Before Loaded, nothing is built unless forced; SmallCaps_Loaded performs the first build.
      if (!isLoaded && !forceIfNotLoaded) return;
      if (Destroying) return;
      smallCapsRuns.Clear();
      Inlines.Clear();

      char ch;
      StringBuilder sb = new StringBuilder();
      bool isLower = false; //are the currently accumulated characters in the lower case?

      for (int i = 0; i < text.Length; i++) {
        ch = text[i];
        // Each switch between lowercase and non-lowercase closes the current run, so "Hello"
        // becomes run "H" and then run "ELLO", with the second one shrunk.
        if (char.IsLower(ch) != isLower) { //case changing
                                           //finish up current set of characters
          if (sb.Length > 0) {
            Inlines.Add(new Run(sb.ToString().ToUpper()));
            if (isLower) smallCapsRuns.Add((Run)Inlines.LastInline);
            sb = new StringBuilder();
          }
          // The flag flips even when the buffer is empty, which happens only at the first
          // character when that character is lowercase.
          isLower = !isLower; // begin new set
        }
        sb.Append(ch);
      }

      //now for last accumulated set of words
      if (sb.Length > 0) {
        Inlines.Add(new Run(sb.ToString().ToUpper()));
        if (isLower) smallCapsRuns.Add((Run)Inlines.LastInline);
      }

      // The runs are new on every rebuild, so their reduced size must be applied again.
      RefreshFontSize();
    }

    /// <summary>Responds to this object being loaded</summary>
    private void SmallCaps_Loaded(object sender, RoutedEventArgs e) {
      //RefreshText rarely called by application prior to Loaded event firing
      if (!isLoaded) {
        isLoaded = true;
        RefreshText(false);
      }
    }

    /// <summary>Responds to the value of a dependency property changing (mostly for <b>FontSize</b>)</summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
      base.OnPropertyChanged(e);
      // Matching by name keeps the shrunk runs at 80% whenever the span's FontSize changes.
      if (e.Property.Name.Equals("FontSize")) RefreshFontSize();
    }

    /// <summary>Sets the font size of the <see cref="Run">runs</see> to 80% of the font size of this object</summary>
    private void RefreshFontSize() {
      // For example, a FontSize of 15 gives lowercase runs of 12.
      double newFontSize = FontSize * 0.8;
      foreach (Run run in smallCapsRuns) run.FontSize = newFontSize;
    }
  }
}
