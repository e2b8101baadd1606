using System;
using System.ComponentModel;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace LANROTOR.Data
{
    public sealed class Permission : XmlObjectBase
    {
        public Permission()
        {
        }

        public Permission(Copyright copyright)
        {
            this.copyrightID =
                copyright.CopyrightID;

            if (copyright.CopyrightHolder == CopyrightHolder.PublicDomain)
            {
                this.permissionType = PermissionType.Public;
            }
        }

        #region Overriden Members

        /// <summary>
        /// None and Individual have fixed wording. Every other type, Public included, uses the
        /// license form, such as "Used by permission: Name, no. 123.".
        /// </summary>
        public override string ToString()
        {
            switch (this.PermissionType)
            {
                case PermissionType.None:
                    return "REPRINTED ILLEGALLY";

                case PermissionType.Individual:
                    return "Used by permission.";

                default:
                    return string.Format("Used by permission: {0}, no. {1}.", this.LicenseName, this.LicenseNumber);
            }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Internal fields are written directly by TryReadingAttribute, so loading from XML raises
        /// no PropertyChanged.
        /// </summary>
        internal PermissionType permissionType;
        public PermissionType PermissionType
        {
            get { return this.permissionType; }
            set
            {
                if (this.permissionType != value)
                {
                    this.permissionType = value;
                    this.OnPropertyChanged("PermissionType");
                }
            }
        }

        internal Guid copyrightID = Guid.Empty;

        internal string licenseName = "";
        public string LicenseName
        {
            get { return this.licenseName; }
            set
            {
                if (this.licenseName != value)
                {
                    this.licenseName = value;
                    this.OnPropertyChanged("LicenseName");
                }
            }
        }

        internal string licenseNumber = "";
        public string LicenseNumber
        {
            get { return this.licenseNumber; }
            set
            {
                if (this.licenseNumber != value)
                {
                    this.licenseNumber = value;
                    this.OnPropertyChanged("LicenseNumber");
                }
            }
        }
        #endregion

        #region Xml Stuff

        protected override XmlAttributeCollection ToAttributes()
        {
            XmlAttributeCollection collection = base.ToAttributes();

            collection.AddAttribute("CopyrightID", this.copyrightID);
            collection.AddAttribute("Type", this.permissionType.ToString());

            // License name and number are written only for the License type, though
            // TryReadingAttribute accepts them for any type.
            if (this.permissionType == PermissionType.License)
            {
                collection.AddAttribute("LicenseName", this.licenseName);
                collection.AddAttribute("LicenseNumber", this.licenseNumber);
            }

            return collection;
        }

        protected override bool TryReadingAttribute(XmlAttribute attribute)
        {
            switch (attribute.Name)
            {
                case "CopyrightID":
                    return attribute.TryParseGuid(ref this.copyrightID);

                case "Type":
                    return attribute.TryParseEnum<PermissionType>(ref this.permissionType);

                case "LicenseName":
                    this.licenseName = attribute.Value;
                    return true;

                case "LicenseNumber":
                    this.licenseNumber = attribute.Value;
                    return true;
            }

            return base.TryReadingAttribute(attribute);
        }
        #endregion
    }
}
