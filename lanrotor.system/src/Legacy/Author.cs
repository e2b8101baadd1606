/*
 * Legacy credit records with a type and selected stanzas, and author credits that add a name line,
 * birth and death years and an altered flag. They are read from and written to XML attributes
 * through the XmlObjectBase overrides. Reading selected stanzas needs the owning package, so the
 * collection base stamps each newly appended item with its package before that item's attributes
 * are read. The author collection adds cloning, merging of duplicate authors and string round-trip
 * helpers.
 */
using System;
using System.Text;
using System.Collections.ObjectModel;

using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data;
using LANROTOR.Data.Packages;

namespace LANROTOR.Legacy
{
  public class OldCreditBase : XmlObjectBase
  {
    /// <summary>
    /// Set by OldCreditBaseCollection.TryAppendingType; it must be set before the SelectedStanzas
    /// attribute is read, or reading throws.
    /// </summary>
    internal IContentPackage package;
    private CreditType type;
    /// <summary>
    /// Hooked in the constructor so that stanza edits surface as a "SelectedStanzas" property
    /// change.
    /// </summary>
    private SelectedStanzaCollection selectedStanzas = new SelectedStanzaCollection(null);

    public OldCreditBase()
    {
      ((INotifyRecordFieldChanged)selectedStanzas).RecordFieldChanged +=
        new RecordFieldChangedEventHandler(selectedStanzas_Changed);
    }

    public CreditType Type
    {
      get { return type; }
      set
      {
        if (type != value)
        {
          type = value;
          OnPropertyChanged("Type");
        }
      }
    }
    
    public SelectedStanzaCollection SelectedStanzas
    {
    	get { return selectedStanzas; }
    }

    public string StanzasString
    {
      get{ return this.StanzasToString(null); }
    }

    /// <summary>
    /// Builds a fresh list on every access, and StanzasToString reads it twice.
    /// </summary>
    public Collection<string> stanzaNumbers
    {
      get
      {
        Collection<string> sl = new Collection<string>();
        foreach ( Stanza stanza in this.SelectedStanzas )
          sl.Add(stanza.Number);
        return sl;
      }
    }

    public virtual string GetPrefix()
    {
      // A combined type whose text is comma-separated, such as "X, Y", becomes "X and Y".
      return this.Type.ToString().Replace(", "," and ");
    }

    /// <summary>
    /// The parameter hides the field and is only passed on to the collection's ToString. The prefix
    /// depends on this object's own stanza count: one stanza gives "st. ", more give "sts. ", and
    /// none returns an empty string.
    /// </summary>
    public string StanzasToString(SelectedStanzaCollection selectedStanzas)
    {
      if( stanzaNumbers.Count == 0 )
        return "";

      string prefix;

      if (stanzaNumbers.Count == 1 )
        prefix = "st. ";
      else
        prefix = "sts. ";

      string stanzas = this.SelectedStanzas.ToString(selectedStanzas);

      // The prefix is added only when the formatted stanzas are not empty.
      if ( stanzas.Length > 0 )
        stanzas = prefix + stanzas;

      return stanzas;
    }

    private void selectedStanzas_Changed(object sender, RecordFieldChangedEventArgs e)
    {
      OnPropertyChanged("SelectedStanzas");
    }

    protected override XmlAttributeCollection ToAttributes()
    {
      XmlAttributeCollection attributes = base.ToAttributes();
      attributes.AddAttribute("Type", type.ToString());
      attributes.AddAttribute("SelectedStanzas", SelectedStanzaCollection.PreSave(this.selectedStanzas));
      return attributes;
    }

    protected override bool TryReadingAttribute(XmlAttribute attribute)
    {
      switch (attribute.Name)
      {
        case "Type": return attribute.TryParseEnum<CreditType>(ref type);
        case "SelectedStanzas": 
          if (package == null)
            throw new NullReferenceException();
          // The saved text is resolved against the package's stanzas. The replacement collection
          // needs its own event subscription so that later edits still raise the change.
          selectedStanzas = SelectedStanzaCollection.PreLoad(package.Stanzas, attribute.Value);
          ((INotifyRecordFieldChanged)selectedStanzas).RecordFieldChanged +=
            new RecordFieldChangedEventHandler(selectedStanzas_Changed);
          return true;
      }
      return base.TryReadingAttribute(attribute);
    }
  }

  public sealed class OldAuthor : OldCreditBase
  {
    private bool isAltered;
    private int minYear;
    private int maxYear;
    private string line = "";

    public OldAuthor()
    {}

    public bool Altered
    {
      get { return isAltered; }
      set { isAltered = value; }
    }

    public int Birth
    {
      get { return minYear; }
      set
      {
        if ( minYear != value )
        {
          minYear = value;
          OnPropertyChanged("Birth");
        }
      }
    }

    public int Death
    {
      get { return maxYear; }
      set
      {
        if ( maxYear != value )
        {
          maxYear = value;
          OnPropertyChanged("Death");
        }
      }
    }

    public string Line
    {
      get{ return line; }

      set
      { 
        if ( !line.Equals(value) )
        {
          line = value; 
          OnPropertyChanged("Line");
        }
      }
    }

    /// <summary>
    /// Fails only when validation is asked for, the type includes the Text flag and no stanza is
    /// selected.
    /// </summary>
    public bool IsValid(bool validateStanzas)
    {
      if ( validateStanzas && (this.Type & CreditType.Text) != 0 && this.SelectedStanzas.Count == 0 )
        return false;

      return true;
    }

    public override string ToString()
    {
      return this.ToString(true, null);
    }

    public string ToHtml(bool showPrefix, SelectedStanzaCollection selectedStanzas)
    {
      string s = this.ToString(showPrefix, selectedStanzas);
      return HtmlParser.UnicodeToEscapeCode(s);
    }

    /// <summary>
    /// The output is built as an optional "prefix: ", then the line, then ", " with the stanza text
    /// if there is any, then ", alt." if the credit is altered.
    /// </summary>
    public string ToString(bool showPrefix, SelectedStanzaCollection selectedStanzas)
    {
      StringBuilder sb = new StringBuilder();

      if (showPrefix)
      {
        sb.Append(this.GetPrefix());
        sb.Append(": ");
      }
      
      sb.Append(this.Line);
      
      string stanzas = this.StanzasToString(selectedStanzas);
      if ( stanzas.Length > 0)
      {
        sb.Append(", ");
        sb.Append(stanzas);
      }

      if ( Altered )
        sb.Append(", alt.");

      return sb.ToString();
    }
    
    /// <summary>
    /// Compares type, line and both years; stanzas and the altered flag are ignored.
    /// </summary>
    public override bool Equals(object obj)
    {
      OldAuthor a = obj as OldAuthor;
      if (a == null)
        return false;

      return this.Type.Equals(a.Type) &&
        line.Equals(a.line) &&
        minYear == a.minYear &&
        maxYear == a.maxYear;
    }

    public override int GetHashCode()
    {
      // Uses only Line and Type, both of which Equals compares, so equal authors get equal hashes.
      return this.Line.GetHashCode() + this.Type.GetHashCode();
    }

    public OldAuthor Clone()
    {
      // MemberwiseClone is shallow, so the clone shares the selected stanza collection and the
      // package with the original.
      return (OldAuthor)base.MemberwiseClone();
    }

    protected override XmlAttributeCollection ToAttributes()
    {
      XmlAttributeCollection attributes = base.ToAttributes();
      attributes.AddAttribute("Birth", minYear);
      attributes.AddAttribute("Death", maxYear);
      attributes.AddAttribute("Line", line);
      // Only IsAltered goes through AddAttributeIf; Birth, Death and Line are always written.
      attributes.AddAttributeIf("IsAltered", true, isAltered);
      return attributes;
    }

    protected override bool TryReadingAttribute(XmlAttribute attribute)
    {
      switch (attribute.Name)
      {
        case "Birth" : return attribute.TryParseInt32(ref minYear);
        case "Death" : return attribute.TryParseInt32(ref maxYear);
        case "Line"  : line = attribute.Value; return true;
        case "IsAltered" : return attribute.TryParseBoolean(ref isAltered);
      }
      return base.TryReadingAttribute (attribute);
    }
  }

  public abstract class OldCreditBaseCollection<T> : XmlObjectCollection<T>, INotifyRecordFieldChanged
    where T : OldCreditBase, new()
  {
    // Data member for the read-only Package property.
    private IContentPackage _package;

    // Constructor intended for serialization use only.
    protected OldCreditBaseCollection(){}

    // Constructor to create a new collection bound to a package.
    protected OldCreditBaseCollection ( IContentPackage package )
    {
      _package = package;
    }

    public IContentPackage Package
    { get { return _package; } }

    protected override bool TryAppendingType(string typeName, object context, out IXmlObject newObject)
    {
      // The new item receives the collection's package so that its SelectedStanzas attribute can
      // be resolved.
      bool result = base.TryAppendingType (typeName, null, out newObject);
      if (result)
        ((OldCreditBase)(object)newObject).package = _package;
      return result;
    }
  }

  public sealed class OldAuthorCollection : OldCreditBaseCollection<OldAuthor>
  {
    public OldAuthorCollection()
    {}

    public OldAuthorCollection( IContentPackage package )
      : base(package)
    {}

    public OldAuthorCollection Clone()
    {
      // The copy is bound to the same package, and each author is shallow-cloned.
      OldAuthorCollection newAuthors = new OldAuthorCollection(this.Package);

      for ( int i = 0; i < this.Count; i++ )
        newAuthors.Add(this[i].Clone());
      
      return newAuthors;
    }

    /// <summary>
    /// Incoming authors are matched on Line, Birth and Death. Each match gets the incoming type
    /// flags ORed in and any stanzas it lacks; for example, stanzas {1,2} merged with {2,3} give
    /// {1,2,3}. An unmatched author is added as the same instance, not a copy.
    /// </summary>
    public void Merge(OldAuthorCollection value)
    {
      Boolean unique;
      OldAuthor author, newAuthor;
      Stanza stanza;
      SelectedStanzaCollection stanzas, newStanzas;
      for (int j = 0; j < value.Count; j++)
      {
        newAuthor = value[j];
        unique = true;
        for (int i = 0; i < this.Count; i++)
        {
          author = this[i];
          if (author.Line.Equals(newAuthor.Line))
          {
            if (author.Birth.Equals(newAuthor.Birth))
            {
              if (author.Death.Equals(newAuthor.Death))
              {
                author.Type |= newAuthor.Type;
                stanzas = author.SelectedStanzas;
                newStanzas = newAuthor.SelectedStanzas;
                for (int k = 0; k < newStanzas.Count; k++)
                {
                  stanza = newStanzas[k];
                  if (!stanzas.Contains(stanza))
                    stanzas.Add(stanza);
                }
                unique = false;
              }
            }
          }
        }
        if (unique)
          this.Add(newAuthor);
      }
    }

    public static OldAuthorCollection PreLoad(string xml)
    {
      OldAuthorCollection o = XmlObjectSerializer.ParseObject<OldAuthorCollection>(xml, null);
      // An unparsable string yields an empty collection that has no package.
      if (o == null)
        return new OldAuthorCollection();
      return o;
    }

    public static string PreSave(OldAuthorCollection authors)
    {
      return XmlObjectSerializer.WriteObject(authors);
    }
  }
}
