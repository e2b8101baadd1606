using System;

using RENVATRA.Data;
using RENVATRA.Xml;

namespace LANROTOR.Legacy
{
  /// <summary>
  /// An old copyright credit: the holder it names and the year of origin, beside the type flags
  /// and chosen stanzas of OldCreditBase. OldCopyrightCollection.Merge matches credits on both.
  /// </summary>
  public sealed class OldCopyright : OldCreditBase
  {
    public Guid copyrightHolderID = Guid.Empty;
    private string origin = "";

    public OldCopyright()
    {}

    public string Origin
    {
      get { return origin; }
      set
      {
        if (!origin.Equals(value))
        {
          origin = value;
          OnPropertyChanged("Origin");
        }
      }
    }

    protected override XmlAttributeCollection ToAttributes()
    {
      XmlAttributeCollection attributes = base.ToAttributes();
      attributes.AddAttribute("CopyrightHolderID", copyrightHolderID);
      attributes.AddAttribute("Origin", origin);
      return attributes;
    }

    protected override bool TryReadingAttribute(XmlAttribute attribute)
    {
      switch (attribute.Name)
      {
        case "CopyrightHolderID": return attribute.TryParseGuid(ref copyrightHolderID);
        case "Origin": origin = attribute.Value; return true;
      }
      return base.TryReadingAttribute(attribute);
    }
  }
}
