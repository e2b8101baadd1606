/*
 * Holds slide margins and slide size, with defaults of 20 units on every side and 1024 by 768.
 * Both are written to and read from XML attributes through DataUtilities. The setters raise a
 * change only when the value differs.
 */
using System;
using System.Windows;
using RENVATRA.Data;

namespace LANROTOR.Data
{
    public sealed class SlideSettings: XmlObjectBase
    {
        #region Margins
        public Thickness Margins {
            get { return this.margins; }
            set {
                if (!this.margins.Equals(value)) {
                    this.margins = value;
                    this.OnPropertyChanged("Margins");
                }
            }
        }
        #endregion


        #region Size
        public Size Size {
            get { return this.size; }
            set {
                if (!this.size.Equals(value)) {
                    // A zero width or height is ignored, so setting Size to 0 by 768 keeps the
                    // previous size and raises nothing. Sizes read from XML skip this check.
                    if (value.Height == 0.0) {
                        return;
                    }
                    if (value.Width == 0.0) {
                        return;
                    }
                    this.size = value;
                    this.OnPropertyChanged("Size");
                }
            }
        }
        #endregion


        #region Duplication Support
        public SlideSettings Clone()
        {
            // Copies both values into a new instance without raising change events. Thickness and
            // Size are structs, so the copy is independent.
            var result = new SlideSettings();
            result.margins = this.margins;
            result.size = this.size;
            return result;
        }
        #endregion


        #region IXmlObject Members
        protected override RENVATRA.Xml.XmlAttributeCollection ToAttributes()
        {
            var result = base.ToAttributes();
            // Both attributes are always written, even when they hold the default values.
            result.AddAttribute("Margins", DataUtilities.PreSaveThickness(this.margins));
            result.AddAttribute("Size", DataUtilities.PreSaveSize(this.size));
            return result;
        }


        protected override bool TryReadingAttribute(RENVATRA.Xml.XmlAttribute attribute)
        {
            switch (attribute.Name)
            {
                case "Margins":
                    this.margins = DataUtilities.PreLoadThickness(attribute.Value);
                    break;
                case "Size":
                    this.size = DataUtilities.PreLoadSize(attribute.Value);
                    break;
                default:
                    return base.TryReadingAttribute(attribute);
            }
            return true;
        }
        #endregion


        #region Storage
        private Thickness margins = new Thickness(20);
        private Size size = new Size(1024, 768);
        #endregion
    }
}
