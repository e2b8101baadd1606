using System;
using System.Xml.Serialization;

using RENVATRA;
using RENVATRA.Data;


namespace LANROTOR.Data
{
    public class PermissionCollection : XmlObjectCollection<Permission>
    {
        public Permission this[Copyright copyright]
        {
            get
            {
                int q = IndexOf(copyright);
                if (q >= 0) return this[q];
                return null;
            }
            set
            {
                int q = IndexOf(copyright);
                if (q >= 0) this[q] = value;
            }
        }

        public bool Contains(Copyright copyright)
        {
            return IndexOf(copyright) >= 0;
        }

        public int IndexOf(Copyright copyright)
        {
            // Linear scan; if several permissions share an ID, the first one wins.
            for(int i = 0; i < Count; i++)
            {
                Permission p = this[i];
                if(p.copyrightID.Equals(copyright.CopyrightID))
                    return i;
            }
            return -1;
        }

        public static PermissionCollection PreLoad(string value)
        {
            PermissionCollection p = XmlObjectSerializer.ParseObject<PermissionCollection>(value, null);
            // When parsing gives null, callers still get an empty collection.
            if (p == null) p = new PermissionCollection();
            return p;
        }

        public static string PreSave(PermissionCollection value)
        {
            return XmlObjectSerializer.WriteObject(value);
        }
    }
}
