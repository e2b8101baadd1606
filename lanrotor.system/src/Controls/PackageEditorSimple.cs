using System;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using RENVATRA;
using RENVATRA.Controls;
using LANROTOR.Data;
using LANROTOR.Data.Formats;
using LANROTOR.Data.Packages;

namespace LANROTOR.Controls
{
  public class PackageEditorSimple: EditorBase
  {
    #region Constructors
    public PackageEditorSimple() :
      base()
    {
      // The grid holds every editor built so far. It sits in row 1 of whatever grid contains this
      // control and is the control's whole content.
      this.gridEditors= new Grid();
      this.gridEditors.SetValue(Grid.RowProperty, 1);
      this.Content= this.gridEditors;
    }
    #endregion
    #region Properties
    public IPackage Package{
      get{ return this.Value as IPackage; }
      set{ this.Value= value; }
    }


    /// <summary>
    /// Reports changes only when a package is loaded. Either the package itself has changes, or the
    /// visible editor implements ICanHasChanges and reports them. Edits not yet written back by
    /// SaveContent show up only through that second check.
    /// </summary>
    public override bool HasChanges
    {
      get {
        if (this.package == null)
        {
          return false;
        }
        if (this.package.HasChanges)
        {
          return true;
        }
        var hasChangesEditor= this.editor as ICanHasChanges;
        return hasChangesEditor == null ? false : hasChangesEditor.HasChanges;
      }
    }


    /// <summary>
    /// IsReadOnly is read only when the shared xaml editor is first built, so setting it later does
    /// not reach an editor that already exists.
    /// </summary>
    public bool IsReadOnly
    {
      get { return this.isReadOnly; }
      set { this.isReadOnly= value; }
    }


    public ContentName SelectedName
    {
      get { return this.selectedName; }
      set
      {
        if (this.contentPackage != null &&
          value != null &&
          value != ContentName.Authors &&
          value != ContentName.Copyrights &&
          value != ContentName.Stanzas &&
          !this.contentPackage.ContainsName(value))
        {
          value= null;
        }
        // A null current name always passes, so setting null twice still runs the switch.
        // SaveContent(null) returns at once, and ShowEditor(PrepareEditor(null)) hides the visible
        // editor and shows none.
        if (this.selectedName == null || this.selectedName != value)
        {
          // The outgoing content is saved before selectedName changes, because SaveContent picks
          // the editor to read from by that name's format.
          this.SaveContent(this.selectedName);
          this.selectedName= value;
          if (value == ContentName.Authors)
          {
            this.ShowAuthors();
          }
          else if (value == ContentName.Copyrights)
          {
            this.ShowCopyrights();
          }
          else if (value == ContentName.Stanzas)
          {
            this.ShowStanzas();
          }
          else
          {
            this.ShowEditor(this.PrepareEditor(value));
          }
        }
      }
    }


    public Guid SelectedStanzaID
    {
      get { return this.selectedStanzaID; }
      set
      {
        // Equal IDs are ignored. This ends the round trip when an editor's SelectionChanged
        // handler sets this property to the ID it already holds.
        if (!this.selectedStanzaID.Equals(value))
        {
          this.selectedStanzaID= value;
          // Pushes the new ID into whichever stanza-slicing editors exist, so switching between
          // sliced music and sliced text keeps the same stanza selected.
          if (this.musicSliceEditor != null)
          {
            this.musicSliceEditor.SelectedStanzaID= value;
          }
          if (this.stanzaTextCollectionEditor != null)
          {
            this.stanzaTextCollectionEditor.SelectedStanzaID= value;
          }
        }
      }
    }
    #endregion
    #region Value Access
    protected override void _ApplyEdits(bool duringDisplayValue)
    {
      // While a value is being displayed, the editors still hold the previous package's content,
      // so nothing is saved then.
      if (!duringDisplayValue)
      {
        this.SaveContent(this.selectedName);
      }
    }


    protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e)
    {
    }
    #endregion
    #region DisplayValue
    protected override void DisplayValue()
    {
      this.package= this.Value as IPackage;
      // The StanzasChanged handler moves from the old content package to the new one, so stanza
      // changes are heard only from the package in view.
      if (this.contentPackage != null)
      {
        this.contentPackage.StanzasChanged-= this.package_StanzasChanged;
      }
      this.contentPackage= this.package.ToContentPackage();
      if (this.contentPackage != null)
      {
        this.contentPackage.StanzasChanged+= this.package_StanzasChanged;
      }

      // Cleared without saving, so the next SelectedName change does not write the previous
      // package's editor state into the new package. The editor already shown stays visible until
      // that change.
      this.selectedName= null;
      if (this.contentPackage != null)
      {
        // Only editors that already exist are reloaded here; ShowAuthors and ShowCopyrights load
        // the package themselves when they build one.
        if (this.authorsEditor != null){
          this.authorsEditor.LoadPackage(this.contentPackage);
        }
        if (this.copyrightsEditor != null){
          this.copyrightsEditor.LoadPackage(this.contentPackage);
        }
      }
      else
      {
        if (this.authorsEditor != null){
          this.authorsEditor.LoadPackage(null);
        }
        if (this.copyrightsEditor != null){
          this.copyrightsEditor.LoadPackage(null);
        }
      }
    }
    #endregion
    #region ShowEditor Methods
    private void ShowStanzas()
    {
      if (this.stanzasEditor == null)
      {
        this.stanzasEditor= new StanzasEditor();
      }
      // The stanzas are handed over on every show, so the editor reflects the current content
      // package; with none loaded it gets null.
      this.stanzasEditor.Stanzas= this.contentPackage == null ?
        null : this.contentPackage.Stanzas;
      this.ShowEditor(this.stanzasEditor);
    }


    private void ShowCopyrights()
    {
      if (this.copyrightsEditor == null)
      {
        this.copyrightsEditor= new CopyrightsEditor();
      }
      this.copyrightsEditor.LoadPackage(this.contentPackage);
      this.ShowEditor(this.copyrightsEditor);
    }


    private void ShowAuthors()
    {
      if (this.authorsEditor == null)
      {
        this.authorsEditor= new AuthorsEditor();
      }
      this.authorsEditor.LoadPackage(this.contentPackage);
      this.ShowEditor(this.authorsEditor);
    }
    #endregion
    #region Content Views
    /// <summary>
    /// Returns the single cached editor for the name's format, building it on first use. It returns
    /// null for a null name or for a format not listed here. Text and TextWithImages share one
    /// TooledXamlEditor, and PrepareEditor sets AllowsImages to tell them apart. The wait cursor is
    /// cleared in finally, so it is reset even if a constructor throws.
    /// </summary>
    private System.Windows.UIElement AssertEditor(ContentName name)
    {
      if (name == null)
      {
        return null;
      }
      try{
        Mouse.OverrideCursor= Cursors.Wait;

        var format= name.Format;

        if (format == ContentFormats.Bml)
        {
          if (this.bmlEditor == null)
          {
            this.bmlEditor= new BmlEditor();
          }
          return this.bmlEditor;
        }

        else if (format == ContentFormats.Midi)
        {
          if (this.midiEditor == null)
          {
            this.midiEditor= new MidiEditor();
          }
          return this.midiEditor;
        }

        else if (format == ContentFormats.SlicedMusic)
        {
          if (this.musicSliceEditor == null)
          {
            this.musicSliceEditor= new MusicSliceEditor();
            // A newly built slicing editor starts on the shared stanza selection and reports its
            // own selection changes back through SelectedStanzaID.
            this.musicSliceEditor.SelectedStanzaID= this.selectedStanzaID;
            this.musicSliceEditor.SelectionChanged+= this.musicSliceEditor_SelectionChanged;
          }
          return this.musicSliceEditor;
        }

        else if (format == ContentFormats.SlicedText)
        {
          if (this.stanzaTextCollectionEditor == null)
          {
            this.stanzaTextCollectionEditor= new StanzaTextCollectionEditor();
            this.stanzaTextCollectionEditor.SelectedStanzaID= this.selectedStanzaID;
            this.stanzaTextCollectionEditor.SelectionChanged+= this.stanzaBox_SelectionChanged;
          }
          return this.stanzaTextCollectionEditor;
        }

        else if (format == ContentFormats.Text)
        {
          if (this.xamlEditor == null)
          {
            this.xamlEditor= new TooledXamlEditor();
            this.xamlEditor.IsReadOnly= this.isReadOnly;
          }
          return this.xamlEditor;
        }

        else if (format == ContentFormats.TextWithImages)
        {
          if (this.xamlEditor == null)
          {
            this.xamlEditor= new TooledXamlEditor();
            this.xamlEditor.IsReadOnly= this.isReadOnly;
          }
          return this.xamlEditor;
        }
      }
      finally{
        Mouse.OverrideCursor= null;
      }

      //default return null
      return null;
    }


    /// <remarks>Can return null, if no content type support exists</remarks>
    private System.Windows.UIElement PrepareEditor(ContentName name)
    {
      var result= this.AssertEditor(name);
      // With no content package loaded, the editor is returned as it is, without new content.
      if (result != null && this.contentPackage != null)
      {
        try{
          Mouse.OverrideCursor= Cursors.Wait;

          // GetContent is reached through the IPackage interface. A null result becomes an empty
          // string for Bml, while the other formats hand it to their readers unchanged.
          var content= ((IPackage)this.contentPackage).GetContent(name);
          var format= name.Format;

          if (format == ContentFormats.Bml)
          {
            // Bml content is decoded from UTF-8 bytes into the editor's string.
            this.bmlEditor.Bml= content == null ?
              string.Empty : Encoding.UTF8.GetString(content);
          }

          else if (format == ContentFormats.Midi)
          {
            this.midiEditor.Midi= content;
          }

          else if (format == ContentFormats.SlicedMusic)
          {
            // The slice editor gets the package's stanzas alongside the slices read from the
            // content.
            this.musicSliceEditor.Stanzas= this.contentPackage.Stanzas;
            this.musicSliceEditor.MusicSlices= MusicSliceCollection.PreLoad(content);
          }
          
          else if (format == ContentFormats.SlicedText)
          {
            this.stanzaTextCollectionEditor.LoadStanzas(this.contentPackage.Stanzas,
              format.Read(content) as StanzaTextCollection);
          }

          else if (format == ContentFormats.Text)
          {
            this.xamlEditor.AllowsImages= false;
            this.xamlEditor.LoadXdml(format.ToXdml(content));
          }

          else if (format == ContentFormats.TextWithImages)
          {
            this.xamlEditor.AllowsImages= true;
            this.xamlEditor.LoadXdmlPackage(format.ToXdmlPackage(content));
          }
        }
        finally{
          Mouse.OverrideCursor= null;
        }
      }
      return result;
    }


    /// <summary>
    /// Hides the previous editor rather than removing it, adds the new one to the grid only the
    /// first time, and brings it to the front. A null editor leaves nothing visible.
    /// </summary>
    private void ShowEditor(System.Windows.UIElement editor)
    {
      if (this.editor != null)
      {
        this.editor.Visibility= System.Windows.Visibility.Hidden;
      }
      this.editor= editor;
      if (this.editor != null)
      {
        this.editor.Visibility= System.Windows.Visibility.Visible;
        if (!this.gridEditors.Children.Contains(this.editor))
        {
          this.gridEditors.Children.Add(this.editor);
        }
        this.gridEditors.BringToFront(editor);
      }
    }
    #endregion
    #region Content Management
    /// <summary>
    /// Writes the editor state for the named content back into the content package. Stanzas are
    /// copied before the ContainsName check, so they are saved even when the package has no content
    /// entry by that name. For every other name the package must contain the name and the format's
    /// editor must exist, or nothing is written. The editor's value is turned into bytes by the
    /// format's Write and stored with SetContent.
    /// </summary>
    private void SaveContent(ContentName name)
    {
      if (name == null)
      {
        return;
      }
      if (this.contentPackage == null)
      {
        return;
      }

      if (name == ContentName.Stanzas && this.stanzasEditor != null)
      {
        var stanzas= this.stanzasEditor.Stanzas;
        // A null stanzas list leaves the package's stanzas as they were.
        if (stanzas != null)
        {
          this.contentPackage.Stanzas= stanzas;
        }
      }

      // This check uses package, not contentPackage; both were set together in DisplayValue.
      if (!this.package.ContainsName(name))
      {
        return;
      }

      object value= null;
      var format= name.Format;

      if (format == ContentFormats.Bml)
      {
        // An editor that was never built has nothing to write back, so the stored content is left
        // untouched.
        if (this.bmlEditor == null)
        {
          return;
        }
        value= this.bmlEditor.Bml;
      }

      else if (format == ContentFormats.Midi)
      {
        if (this.midiEditor == null)
        {
          return;
        }
        value= this.midiEditor.Midi;
      }

      else if (format == ContentFormats.SlicedMusic)
      {
        if (this.musicSliceEditor == null)
        {
          return;
        }
        value= this.musicSliceEditor.MusicSlices;
      }
      
      else if (format == ContentFormats.SlicedText)
      {
        if (this.stanzaTextCollectionEditor == null)
        {
          return;
        }
        value= this.stanzaTextCollectionEditor.SaveStanzas();
      }

      else if (format == ContentFormats.Text)
      {
        if (this.xamlEditor == null)
        {
          return;
        }
        value= this.xamlEditor.SaveXdml();
      }

      else if (format == ContentFormats.TextWithImages)
      {
        if (this.xamlEditor == null)
        {
          return;
        }
        value= this.xamlEditor.SaveXdmlPackage();
      }

      var content= format.Write(value);
      this.contentPackage.SetContent(name, content);
    }
    #endregion
    /// <summary>
    /// Keeps the sliced text editor's stanza list in step with the content package whenever its
    /// stanzas change.
    /// </summary>
    private void package_StanzasChanged(object sender, EventArgs e)
    {
      if (this.stanzaTextCollectionEditor != null)
      {
        this.stanzaTextCollectionEditor.Stanzas= this.contentPackage.Stanzas;
      }
    }
    /// <summary>
    /// Both selection handlers go through SelectedStanzaID, so the other slicing editor follows the
    /// new selection.
    /// </summary>
    private void musicSliceEditor_SelectionChanged(object sender, EventArgs e)
    {
      this.SelectedStanzaID= this.musicSliceEditor.SelectedStanzaID;
    }
    private void stanzaBox_SelectionChanged(object sender, EventArgs e)
    {
      this.SelectedStanzaID= this.stanzaTextCollectionEditor.SelectedStanzaID;
    }
    #region Storage
    /// <summary>
    /// The shared stanza selection is kept here, so an editor built later starts on it.
    /// </summary>
    private Guid selectedStanzaID= Guid.Empty;
    private Grid gridEditors;
    private IPackage package;
    private IContentPackage contentPackage;
    private bool isReadOnly= false;
    private ContentName selectedName= null;
    /// <summary>
    /// The editor currently shown, or null; ShowEditor hides it before switching.
    /// </summary>
    private System.Windows.UIElement editor;
    private AuthorsEditor authorsEditor= null;
    private CopyrightsEditor copyrightsEditor= null;
    private StanzasEditor stanzasEditor= null;
    private TooledXamlEditor xamlEditor= null;
    private StanzaTextCollectionEditor stanzaTextCollectionEditor= null;
    private MusicSliceEditor musicSliceEditor= null;
    private MidiEditor midiEditor= null;
    private BmlEditor bmlEditor= null;
    #endregion
  }
}
