/*
 * Holds one set of contact details: office, address, phone, fax and email, each kept as a non-null
 * string. The setters turn null into an empty string and raise a property change only when the
 * value differs. Reading from XML assigns the fields directly, with no notifications. Equality and
 * hashing use all five fields, and ToString shows the office.
 */
using System;
using RENVATRA.Xml;
using RENVATRA.Data;

namespace LANROTOR.Data
{
    public sealed class Contact : XmlObjectBase
    {
        #region Office
        public string Office {
            get { return office; }
            set {
                // Null becomes an empty string, so the fields never hold null and Equals,
                // GetHashCode and the Length checks in ToAttributes can call into them without
                // guards. Setting null on an empty Office raises no change.
                if (value == null) {
                    value = string.Empty;
                }
                if (!office.Equals(value)) {
                    office = value;
                    OnPropertyChanged("Office");
                }
            }
        }
        #endregion


        #region Address
        public string Address {
            get { return address; }
            set {
                if (value == null) {
                    value = string.Empty;
                }
                if (!address.Equals(value)) {
                    address = value;
                    OnPropertyChanged("Address");
                }
            }
        }
        #endregion


        #region Phone
        public string Phone {
            get { return phone; }
            set {
                if (value == null) {
                    value = string.Empty;
                }
                if (!phone.Equals(value)) {
                    phone = value;
                    OnPropertyChanged("Phone");
                }
            }
        }
        #endregion


        #region Fax
        public string Fax {
            get { return fax; }
            set {
                if (value == null) {
                    value = string.Empty;
                }
                if (!fax.Equals(value)) {
                    fax = value;
                    OnPropertyChanged("Fax");
                }
            }
        }
        #endregion


        #region EMail
        public string Email {
            get { return email; }
            set {
                if (value == null) {
                    value = string.Empty;
                }
                if (!email.Equals(value)) {
                    email = value;
                    OnPropertyChanged("Email");
                }
            }
        }
        #endregion

        /// <summary>
        /// Each read builds a new instance whose office is set through the field, so no change
        /// event is raised.
        /// </summary>
        public static Contact Default {
            get {
                var result = new Contact();
                result.office = "Default";
                return result;
            }
        }


        #region Duplication Support
        public Contact Clone()
        {
            // MemberwiseClone copies the five string references. Strings are immutable, so setting
            // a property on the clone replaces its own field and leaves the original unchanged.
            return this.MemberwiseClone() as Contact;
        }


        public override string ToString()
        {
            return this.office;
        }


        public override bool Equals(object obj)
        {
            var that = obj as Contact;
            if (that == null)
            {
                return false;
            }
            return this.office.Equals(that.office) &&
              this.address.Equals(that.address) &&
              this.phone.Equals(that.phone) &&
              this.fax.Equals(that.fax) &&
              this.email.Equals(that.email);
        }


        public override int GetHashCode()
        {
            // The five hashes are combined with XOR, so contacts that are equal under Equals
            // always give equal hash codes.
            return this.office.GetHashCode() ^
              this.address.GetHashCode() ^
              this.phone.GetHashCode() ^
              this.fax.GetHashCode() ^
              this.email.GetHashCode();
        }
        #endregion


        #region IXmlObject Members
        protected override XmlAttributeCollection ToAttributes()
        {
            var result = base.ToAttributes();
            // Only non-empty fields become attributes; a contact with just an office writes only
            // Office.
            result.AddAttributeIf("Office", this.office, this.office.Length > 0);
            result.AddAttributeIf("Address", this.address, this.address.Length > 0);
            result.AddAttributeIf("Phone", this.phone, this.phone.Length > 0);
            result.AddAttributeIf("Fax", this.fax, this.fax.Length > 0);
            result.AddAttributeIf("Email", this.email, this.email.Length > 0);
            return result;
        }


        protected override bool TryReadingAttribute(XmlAttribute attribute)
        {
            // Values go straight into the fields, bypassing the setters' null handling and change
            // events. Attributes not named here go to the base class.
            switch (attribute.Name)
            {
                case "Office":
                    this.office = attribute.Value;
                    break;
                case "Address":
                    this.address = attribute.Value;
                    break;
                case "Phone":
                    this.phone = attribute.Value;
                    break;
                case "Fax":
                    this.fax = attribute.Value;
                    break;
                case "Email":
                    this.email = attribute.Value;
                    break;
                default:
                    return base.TryReadingAttribute(attribute);
            }
            return true;
        }
        #endregion

        #region Storage
        /// <summary>
        /// The fields start empty rather than null, so two new contacts are equal.
        /// </summary>
        private string office = string.Empty;
        private string address = string.Empty;
        private string phone = string.Empty;
        private string fax = string.Empty;
        private string email = string.Empty;
        #endregion
    }
}
