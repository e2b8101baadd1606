/*
 * Represents one search hit, placing a matched word by content name, field, index, stanza id and
 * word index, and also carrying the word and its verse number. iHit reads and writes itself as XML
 * attributes through XmlObjectSerializer and writes short attribute names only for values that
 * differ from their defaults. iHitContext is a small value type that groups the location fields.
 * Equality and hashing use the word index, stanza id, field and content name; index, word and
 * verse number take no part.
 */
using System;
using System.Linq;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Documents;
using RENVATRA.Xml;

namespace LANROTOR.Data.Indexing
{
    /// <summary>
    /// A "hit" used in generating search results.
    /// </summary>
    public class iHit : XmlObjectBase
    {
        /// <summary>
        /// Set only by the three-argument constructor or from the wi attribute; the property has no
        /// setter.
        /// </summary>
        private int wordIndex;
        private iHitContext? context;
        /// <summary>
        /// Guid.Empty stands for no stanza, and sid is then not written.
        /// </summary>
        private Guid stanzaID = Guid.Empty;
        private string field = "";
        private string contentName = "";
        /// <summary>
        /// -1 stands for no index; ToAttributes writes i only for values of 0 or more.
        /// </summary>
        private int index = -1;

        public iHit() :
            base()
        {
        }

        /// <summary>
        /// characterIndex and snippet are taken as arguments, but only wordIndex is kept.
        /// </summary>
        public iHit(
            int characterIndex,
            int wordIndex,
            string snippet) :
            base()
        {
            this.wordIndex = wordIndex;
        }

        public string ContentName
        {
            get { return this.contentName; }
            set { this.contentName = value; }
        }

        public string Field
        {
            get { return this.field; }
            set { this.field = value; }
        }

        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        public Guid StanzaID
        {
            get { return this.stanzaID; }
            set { this.stanzaID = value; }
        }

        public int WordIndex
        {
            get { return this.wordIndex; }
        }

        public iHitContext Context
        {
            get
            {
                // The context is built on first read and cached, so changing ContentName, Field,
                // Index or StanzaID later does not change the context already returned.
                if (!this.context.HasValue) this.context = new iHitContext(
                    this.ContentName, 
                    this.Field, 
                    this.Index, 
                    this.StanzaID);
                return this.context.Value;
            }
        }

        public string Word { get; set; }

        public int VerseNumber { get; set; }

        public override bool Equals(object value)
        {
            iHit that = value as iHit;
            // The cast to object compares references, so a null value or one that is not an iHit
            // is unequal.
            if ((object)that == null) return false;
            // Two hits that differ only in Index, Word or VerseNumber are equal.
            return
                this.wordIndex.Equals(that.wordIndex) &&
                this.stanzaID.Equals(that.stanzaID) &&
                this.field.Equals(that.field) &&
                this.contentName.Equals(that.contentName);
        }

        public override int GetHashCode()
        {
            // XOR of the same four fields that Equals compares, so equal hits get equal hash
            // codes.
            return wordIndex.GetHashCode() ^
                stanzaID.GetHashCode() ^
                field.GetHashCode() ^
                contentName.GetHashCode();
        }

        public static iHit PreLoad(string oml)
        {
            return XmlObjectSerializer.ParseObject<iHit>(oml, null);
        }

        public static string PreSave(iHit value)
        {
            return XmlObjectSerializer.WriteObject(value);
        }

        protected override XmlAttributeCollection ToAttributes()
        {
            XmlAttributeCollection attributes = base.ToAttributes();
            // Each attribute is written only when set: cn and f when not empty, i when 0 or more,
            // sid when not Guid.Empty, wi when above 0. Word and VerseNumber are never written, so
            // they are lost on a round trip.
            attributes.AddAttributeIf("cn", this.contentName, this.contentName != null && this.contentName.Length > 0);
            attributes.AddAttributeIf("i", this.index, this.index >= 0);
            attributes.AddAttributeIf("f", this.field, this.field != null && this.field.Length > 0);
            attributes.AddAttributeIf("sid", this.stanzaID, !this.stanzaID.Equals(Guid.Empty));
            attributes.AddAttributeIf("wi", this.wordIndex, this.wordIndex > 0);
            return attributes;
        }

        protected override bool TryReadingAttribute(XmlAttribute attribute)
        {
            switch (attribute.Name)
            {
                case "cn":
                    this.contentName = attribute.Value;
                    return true;
                case "f":
                    this.field = attribute.Value;
                    return true;
                case "i":
                    // Numbers and the GUID are parsed straight into their fields through ref.
                    return attribute.TryParseInt32(ref this.index);
                case "sid":
                    return attribute.TryParseGuid(ref this.stanzaID);
                case "wi":
                    return attribute.TryParseInt32(ref this.wordIndex);
            }
            // Attribute names not handled here are passed to the base class.
            return base.TryReadingAttribute(attribute);
        }
    }

    /// <summary>
    /// Cannot change after construction because its setters are private, so each value is a
    /// snapshot of one hit's location.
    /// </summary>
    public struct iHitContext
    {
        public iHitContext(
            string contentName,
            string field,
            int index,
            Guid stanzaID)
            : this()
        {
            this.ContentName = contentName;
            this.Field = field;
            this.Index = index;
            this.StanzaID = stanzaID;
        }

        public string ContentName { get; private set; }

        public string Field { get; private set; }

        public int Index { get; private set; }

        public Guid StanzaID { get; private set; }
    }
}
