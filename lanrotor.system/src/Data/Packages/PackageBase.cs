/*
 * Base for package types: it holds a name and a GUID identity, writes and reads them as XML
 * attributes, and tracks the module and liturgy element the package belongs to. PackageT is the
 * concrete subclass itself, so Create and Clone can build an instance of the right type. Equality
 * and the hash code rest only on the package ID. WriteToXamlPackage resolves a content name,
 * fetches its bytes and appends them to an Xdml package through the name's format, with extra
 * handling for sliced music. Once attached to a record, the package follows the record's Attached
 * and Detached events to keep AttachedModule current.
 */
#region Namespace and Usings

using System;
using System.Collections.Generic;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data.Formats;
using LANROTOR.Data.Indexing;

#endregion

namespace LANROTOR.Data.Packages {
    public abstract class PackageBase<PackageT>:XmlObjectBase, IPackage where PackageT:PackageBase<PackageT>, new() {

        #region Private Fields

        private string name = "";
        /// <summary>
        /// Each instance starts with a fresh GUID; reading an ID or PackageID attribute overwrites
        /// it.
        /// </summary>
        private Guid packageID = Guid.NewGuid();
        private IModule attachedModule;
        private ILiturgyElement owner;

        #endregion

        #region Construction

        /// <summary>
        /// OnInstantiate runs for every instance, including the ones made by Create and by Clone.
        /// </summary>
        public PackageBase() {
            OnInstantiate();
        }

        /// <summary>
        /// OnInstantiateNew runs only here, after the constructor's OnInstantiate, so a subclass
        /// can set defaults that apply only to brand-new packages.
        /// </summary>
        public static PackageT Create() {
            PackageT candidate = new PackageT();
            candidate.OnInstantiateNew();
            return candidate;
        }

        protected virtual void OnInstantiate() { }
        protected virtual void OnInstantiateNew() { }

        #endregion

        #region IPackage Properties

        public IModule AttachedModule {
            get { return attachedModule; }
        }

        public virtual bool HasChanges {
            get { return false; }
        }

        public ILiturgyElement LiturgyElement {
            get { return owner; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// OnObjectChanged is raised only when the new value differs from the current one.
        /// </summary>
        public virtual string Name {
            get { return name; }
            set {
                if(name != value) {
                    name = value;
                    OnObjectChanged();
                }
            }
        }

        public Guid PackageID {
            get { return packageID; }
            set { packageID = value; }
        }

        public virtual string LongName {
            get { return Name; }
        }

        public abstract bool IsEmpty { get; }

        public abstract byte[] GetContent(ContentName name);

        /// <summary>
        /// Two packages are equal when value is a PackageT with the same packageID; Name and
        /// content are not compared.
        /// </summary>
        public override bool Equals(object value) {
            var package = value as PackageT;
            if(package == null) return false;
            return this.packageID.Equals(package.packageID);
        }

        #endregion

        #region Object Methods

        public override int GetHashCode() {
            return packageID.GetHashCode();
        }

        public override string ToString() {
            return Name;
        }

        #endregion

        #region IPackage Methods

        /// <summary>
        /// The copy gets its own new packageID from its constructor, so it is not Equal to the
        /// source. Name and every entry of properties are carried over.
        /// </summary>
        public virtual IPackage Clone() {
            var package = new PackageT();
            package.Name = Name;
            foreach(var pair in base.properties) {
                package.properties.Add(pair.Key, pair.Value);
            }
            return package;
        }

        public virtual void PopulateScriptureIndex(ScriptureIndex index) { }
        /// <summary>
        /// LongName is indexed under the field "Title", and GetTextIndicated answers that field
        /// with Name.
        /// </summary>
        public virtual void PopulateWordIndex(WordIndex index) {
            index.AddText(LongName, this, "Title");
        }

        public virtual string GetPericopesIndicated(iHit value) {
            return "";
        }

        /// <summary>
        /// Returns Name for the Title field and the owner's shared role name for SharedRole when an
        /// owner is set. Returns an empty list for any other field.
        /// </summary>
        public virtual IList<string> GetTextIndicated(iHitContext context, IList<iHit> hits) {
            var candidate = new List<string>();
            if("Title".Equals(context.Field)) candidate.Add(Name);
            if("SharedRole".Equals(context.Field) && owner != null) candidate.Add(owner.SharedRole.Name);
            return candidate;
        }

        public virtual string GetXamlIndicated(iHitContext context) {
            return null;
        }

        public virtual IList<ContentName> QueryContentNames() {
            return new List<ContentName>();
        }

        /// <summary>
        /// When the package does not contain name, FindContentName looks for a substitute. Returns
        /// false when no name is found or when the content has zero bytes, and true once the
        /// content has been appended.
        /// </summary>
        public virtual bool WriteToXamlPackage(RENVATRA.Documents.XdmlPackage xdmlPackage, ContentName name, FormattingProperties properties) {
            if(xdmlPackage == null) throw new ArgumentNullException("package");
            if(!this.ContainsName(name)) name = this.FindContentName(name);
            if(name == null) return false;
            byte[] content = GetContent(name);
            if(content.Length == 0) return false;
            // For sliced music, the Text content is appended when the music append returns any
            // stanzas, using a copy of properties limited to those stanzas. If 3 stanzas were
            // selected and 2 came back, SlideBreakBeforeFirstStanza is true.
            if(name.Format == ContentFormats.SlicedMusic) {
                var cache = MusicSliceCollection.PreLoad(content);
                SelectedStanzaCollection completed = ContentFormats.SlicedMusic.AppendToXdmlPackage(xdmlPackage, cache, properties);
                if(completed.Count > 0) {
                    FormattingProperties stanzaProperties = properties.Clone();
                    stanzaProperties.SelectedStanzas = completed;
                    stanzaProperties.SlideBreakBeforeFirstStanza = completed.Count < properties.SelectedStanzas.Count;
                    xdmlPackage.Append(this, this.FindContentName(ContentType.Text), stanzaProperties);
                }
            }
            else {
                name.Format.AppendToXdmlPackage(xdmlPackage, content, properties);
            }
            return true;
        }

        #endregion

        #region XmlObjectBase Methods

        /// <summary>
        /// The ID attribute is written only when packageID is not Guid.Empty.
        /// </summary>
        protected override XmlAttributeCollection ToAttributes() {
            XmlAttributeCollection attributes = base.ToAttributes();
            attributes.AddAttribute("Name", name);
            attributes.AddAttributeIf("ID", packageID, !packageID.Equals(Guid.Empty));
            return attributes;
        }

        /// <summary>
        /// Reads the GUID from either ID or PackageID; any other attribute is passed to the base
        /// class.
        /// </summary>
        protected override bool TryReadingAttribute(XmlAttribute attribute) {
            switch(attribute.Name) {
                case "Name":
                    name = attribute.Value;
                    return true;
                case "ID":
                case "PackageID":
                    return attribute.TryParseGuid(ref packageID);
            }
            return base.TryReadingAttribute(attribute);
        }

        #endregion

        /// <summary>
        /// The owner set here backs LiturgyElement and supplies the SharedRole text in
        /// GetTextIndicated.
        /// </summary>
        void IPackage.SetLiturgyElement(ILiturgyElement owner) {
            this.owner = owner;
        }

        /// <summary>
        /// Subscribes to the record's Attached and Detached events, and calls OnRecordAttached at
        /// once when the record already reports IsAttached.
        /// </summary>
        protected override void OnAttached(RecordEventArgs e) {
            base.OnAttached(e);
            this.Record.Attached += record_Attached;
            this.Record.Detached += record_Detached;
            if(this.Record.IsAttached) OnRecordAttached();
        }

        /// <summary>
        /// Unsubscribes from the record named in e, then clears the module.
        /// </summary>
        protected override void OnDetached(RecordEventArgs e) {
            base.OnDetached(e);
            if(e.Record != null) {
                e.Record.Attached -= record_Attached;
                e.Record.Detached -= record_Detached;
            }
            OnRecordDetached();
        }

        /// <summary>
        /// The module is taken from the record only when the record is an IModuleRecord; otherwise
        /// it is set to null.
        /// </summary>
        protected virtual void OnRecordAttached() {
            IModuleRecord record = base.Record as IModuleRecord;
            SetAttachedModuleReserved(record == null ? null : record.Module);
        }

        protected virtual void OnRecordDetached() {
            attachedModule = null;
        }

        /// <summary>
        /// Events for any record other than this package's own are ignored.
        /// </summary>
        private void record_Attached(object sender, RecordAttachedEventArgs e) {
            if(base.Record != e.Record) return;
            OnRecordAttached();
        }

        private void record_Detached(object sender, RecordEventArgs e) {
            if(base.Record != e.Record) return;
            OnRecordDetached();
        }

        /// <summary>
        /// OnAttachedModuleChanged fires only when the module actually changes; OnRecordDetached
        /// clears the field directly, without this notification.
        /// </summary>
        internal void SetAttachedModuleReserved(IModule module) {
            if(attachedModule != module) {
                attachedModule = module;
                OnAttachedModuleChanged();
            }
        }

        protected virtual void OnAttachedModuleChanged() { }

        public abstract AssociatedRecordCollection GetAssociatedRecords();

    }

}
