/*
 * Converts a contact collection to and from its XML string for storage. PreLoad returns an empty
 * collection when parsing yields null.
 */
using RENVATRA.Xml;
using RENVATRA.Data;

namespace LANROTOR.Data
{
    public class ContactCollection : XmlObjectCollection<Contact>
    {
        #region Storage Management
        public static ContactCollection PreLoad(string xml)
        {
            return XmlObjectSerializer.ParseObject<ContactCollection>(xml, null) ?? new ContactCollection();
        }


        public static string PreSave(ContactCollection value)
        {
            return XmlObjectSerializer.WriteObject(value);
        }
        #endregion
    }
}
