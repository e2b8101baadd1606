/*
 * A service element is a liturgy element placed in a service; it can hold a custom selected
 * package outside its suggested list, and it reports warnings and errors. FromLiturgyElement
 * builds one from a liturgy element, taking the type and suggested packages from the common
 * element when it refers to a valid one, and wrapping static packages in links. Selection goes
 * through SelectPackage, which either uses the base index-based selection for suggested packages
 * or stores a custom package after raising a before-change event that the owning Service can
 * cancel. Attaching to or detaching from a record resolves the owning Service again, reloads
 * lectionary-supplied packages and subscribes to that service's field changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Documents;
using RENVATRA.Xml;
using LANROTOR.Controls;
using LANROTOR.Data;
using LANROTOR.Documents;
using LANROTOR.Presentations;
using LANROTOR.Data.Packages;
using RENVATRA.Controls;

namespace LANROTOR.Data
{
    /// <summary>
    /// An element of a service.
    /// </summary>
    public sealed class ServiceElement : LiturgyElementBase<ServiceElementCollection, ServiceElement>
    {
        public ServiceElement() : base()
        {
        }

        /// <summary>
        /// Perform a conversion from a liturgy element to a service element.
        /// </summary>
        /// <param name="liturgyElement">The element being converted</param>
        /// <returns>The converted element</returns>
        public static ServiceElement FromLiturgyElement(LiturgyElement liturgyElement)
        {
            // By default the whole subtree of children is converted.
            return FromLiturgyElement(liturgyElement, true);
        }

        /// <summary>
        /// Perform a conversion from a liturgy element to a service element.
        /// </summary>
        /// <param name="liturgyElement">The element being converted.</param>
        /// <param name="convertChildren">Whether or not to convert children.</param>
        /// <returns>The converted element.</returns>
        public static ServiceElement FromLiturgyElement(LiturgyElement liturgyElement, bool convertChildren)
        {
            // A null converter leaves Elements empty; otherwise ConvertLiturgyElement recurses
            // through FromLiturgyElement for each child.
            return FromLiturgyElement(liturgyElement, convertChildren ? ConvertLiturgyElement : (Func<LiturgyElement, ServiceElement>)null);
        }

        /// <summary>
        /// Perform a conversion from a liturgy element to a service element.
        /// </summary>
        /// <param name="liturgyElement">The element being converted.</param>
        /// <param name="converter">The children converter mechanism.</param>
        /// <returns>The converted element.</returns>
        public static ServiceElement FromLiturgyElement(LiturgyElement liturgyElement, Func<LiturgyElement, ServiceElement> converter)
        {
            // Values are copied first; the template package is then rebuilt as a new
            // LiturgyElementPackage, and a static package is wrapped in a StaticPackageLink.
            ServiceElement element = new ServiceElement();
            CopyValues(liturgyElement, element, false);
            LiturgyElementPackage templatePackage = liturgyElement.TemplatePackage;
            if (templatePackage != null)
            {
                IPackage p = templatePackage.Package;
                if (p is StaticPackage)
                    p = new StaticPackageLink((StaticPackage)p);
                element.TemplatePackage = new LiturgyElementPackage((IPackage)p);
            }
            // Type, suggested packages and selected index come from the common element when this
            // element refers to a valid one, and the record used for static-package links follows
            // the same choice, so each link is built with the record the data came from.
            LiturgyElement data = liturgyElement;
            IModuleRecord record = (IModuleRecord)data.Record;
            if (element.RefersToValidCommonElement)
            {
                data = element.CommonElement.data;
                record = element.CommonElement;
            }
            element.Type = data.Type;
            // Static suggested packages are wrapped in links bound to that record; other packages
            // are added unchanged.
            for (int i = 0; i < data.SuggestedPackages.Count; i++)
            {
                LiturgyElementPackage lep = data.SuggestedPackages[i];
                if (lep.Package is StaticPackage)
                {
                    lep = new LiturgyElementPackage((IPackage) new StaticPackageLink(record, (StaticPackage) lep.Package));
                }
                element.SuggestedPackages.Add(lep);
            }
            // The index is copied after the list is filled in the same order, so it points at the
            // same position as in the source.
            element.SelectedPackageIndex = data.SelectedPackageIndex;
            if (converter != null)
                element.Elements.Convert(liturgyElement.Elements, converter);
            return element;
        }

        /// <summary>
        /// Passes itself as the converter, so conversion reaches every level of the tree.
        /// </summary>
        private static ServiceElement ConvertLiturgyElement(LiturgyElement liturgyElement)
        {
            return FromLiturgyElement(liturgyElement, ConvertLiturgyElement);
        }

        /// <summary>
        /// warning and error back the Warning and Error properties. The flag is true only while
        /// SelectPackage hands a suggested package to the base selection, which tells
        /// OnBeforePackageChanged to drop the custom package if the change goes ahead.
        /// </summary>
        ServiceElementWarning warning, error;
        bool _eraseSelectedPackageIfPackageChangeNoCanceled = false;

        public Service Owner {
            get {
                return base.Owner as Service;
            }
        }

        /// <summary>
        /// A custom package stored by SelectPackage comes first; otherwise the base selection among
        /// the suggested packages is returned.
        /// </summary>
        public override LiturgyElementPackage SelectedPackage {
            get {
                if (selectedPackage != null)
                    return selectedPackage;
                return base.SelectedPackage;
            }
            set {
                SelectPackage(value);
            }
        }

        /// <summary>
        /// PropertyChanged is raised only when the new value differs, so assigning the same warning
        /// again raises nothing.
        /// </summary>
        public ServiceElementWarning Warning {
            get {
                return warning;
            }
            internal set {
                if (warning != value) {
                    warning = value;
                    OnPropertyChanged("Warning");
                }
            }
        }

        public ServiceElementWarning Error {
            get {
                return error;
            }
            internal set {
                if (error != value) {
                    error = value;
                    OnPropertyChanged("Error");
                }
            }
        }

        /// <summary>
        /// Inside a service, the owning Service's permissions apply; without a Service owner the
        /// element falls back to its own.
        /// </summary>
        public override PermissionCollection Permissions {
            get {
                Service owner = Owner;
                if (owner != null)
                    return owner.Permissions;
                return base.Permissions;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// A null package clears the selection; any other package is wrapped in a new
        /// LiturgyElementPackage before it is selected.
        /// </summary>
        public bool SelectIPackage(IPackage package)
        {
            return SelectPackage(package == null ? (LiturgyElementPackage)null : new LiturgyElementPackage(package));
        }

        public bool SelectPackage(LiturgyElementPackage value)
        {
            // Returns false, with no events, when the value is already the selected package.
            LiturgyElementPackage old = SelectedPackage;
            if (old == value)
                return false;

            bool b;
            // A package found among the suggestions is selected by index through the base class.
            // The flag makes OnBeforePackageChanged clear any custom package, and it is reset once
            // the base call returns.
            if (SuggestedPackages.Contains(value)) {
                _eraseSelectedPackageIfPackageChangeNoCanceled = true;
                b = base.SelectPackage(SuggestedPackages.IndexOf(value));
                _eraseSelectedPackageIfPackageChangeNoCanceled = false;
                return b;
            }

            // A package outside the suggestions becomes the custom selection: listeners may
            // cancel; otherwise the old package is detached, the new one attached, and
            // selectedPackageIndex set to -1 so the base no longer points at a suggestion.
            PackageCancelEventArgs e = new PackageCancelEventArgs(old, value, false);
            OnBeforePackageChanged(e);
            if (e.Cancel)
                return false;
            DetachLiturgyElementPackage(old);
            AttachLiturgyElementPackage(value);
            this.selectedPackageIndex = -1;
            selectedPackage = value;
            OnAfterPackageChanged(EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Uses an exact, case-sensitive string match against each excluded time.
        /// </summary>
        public bool IsTimeExcluded(string time)
        {
            foreach (string a in ExcludedTimes) {
                if (a == time)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the lectionary-supplied suggestions from the proper name, taken from the common
        /// element when one is referenced; nothing happens for a null owner or an empty name.
        /// </summary>
        public void LoadLectionaryData(Service owner)
        {
            if (owner == null)
                return;
            string name = this.properName;
            if (RefersToValidCommonElement)
                name = CommonElement.data.ProperName;
            if (name.Length == 0)
                return;
            // Packages supplied earlier are removed first, so the repeated calls from SetOwner on
            // each attach and detach replace the suggestions rather than adding to them.
            RemoveLectionarySuppliedPackages();
            // The lookups use the owner argument, but they run only when the element's own Owner
            // is a Service.
            if (Owner != null) {
                List<LiturgyElementPackage> elementPackages;

                /* Names of "" add nothing, "All Readings" adds all Scripture references;
                 * every other name is looked up among the propers.
                 */

                switch(name)
                {
                    case "":
                    break;

                    // "All Readings" adds every reading the service returns.
                    case "All Readings":

                    elementPackages = owner.GetReadings();
                    for (int i = 0; i < elementPackages.Count; ++i)
                        SuggestedPackages.Add(elementPackages[i]);

                    break;

                    default:

                    // Any other name is looked up among the service's suggested propers, with 6
                    // passed as the second argument.
                    elementPackages = owner.GetSuggestedPropers(name, 6);
                    for (int i = 0; i < elementPackages.Count; ++i)
                        SuggestedPackages.Add(elementPackages[i]);

                    break;
                }
            }
            // When suggestions exist and nothing is selected, the first suggestion is selected
            // through SelectPackage, with its events.
            if (SuggestedPackages.Count > 0 && SelectedPackage == null)
                SelectedPackage = SuggestedPackages[0];
        }

        /// <summary>
        /// The custom package is cloned and attached to the clone, so the copy holds its own
        /// instance rather than this element's.
        /// </summary>
        public override ServiceElement Clone()
        {
            ServiceElement clone = base.Clone();
            bool detachedPackage = false;
            if (!detachedPackage) {
                if (this.selectedPackage != null) {
                    clone.selectedPackage = this.selectedPackage.Clone();
                    clone.AttachLiturgyElementPackage(clone.selectedPackage);
                }
            }
            return clone;
        }

        /// <summary>
        /// Searches the base packages first; if none matches, the custom package's PackageID is
        /// compared, and a match there counts as not a template package.
        /// </summary>
        public override bool TryFindingPackage(Guid id, out bool isTemplatePackage, ref IPackage package)
        {
            if (base.TryFindingPackage(id, out isTemplatePackage, ref package))
                return true;
            IPackage p = selectedPackage == null ? null : selectedPackage.Package;
            if (p != null) {
                if (p.PackageID.Equals(id)) {
                    isTemplatePackage = false;
                    package = p;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the records of the custom package and of the psalm tone, the latter as a Special
        /// association, before the base adds its own.
        /// </summary>
        public override void GetAssociatedRecords(AssociatedRecordCollection associatedRecords, bool doRecursive)
        {
            if (selectedPackage != null)
                selectedPackage.GetAssociatedRecords(associatedRecords);
            if (this.PsalmTone != null)
                associatedRecords.Add(new AssociatedRecord() { Association = Association.Special, Record = this.PsalmTone });
            base.GetAssociatedRecords(associatedRecords, doRecursive);
        }

        /// <summary>
        /// Picks which content of lep to show. With the default content name, the content type
        /// comes from the service format for the selected package's kind: hymn, proper and reading
        /// each have their own format, and anything else, including no selected package, uses the
        /// liturgy format. An explicit name is kept if lep contains it; otherwise lep's name for
        /// that type is used.
        /// </summary>
        public override ContentName GetActualContentName(LiturgyElementPackage lep)
        {
            if (lep == null)
                return null;
            ContentName cn;
            if (SelectedContentName == ContentName.Default) {
                LiturgyElementPackage selectedPackage = this.ActualSelectedPackage;
                PackageType pt = selectedPackage == null ? PackageType.Other : selectedPackage.Package.GetPackageType();
                ContentType ct = null;
                ServiceFormat f = this.ServiceFormat;
                switch (pt) {
                    case PackageType.Hymn:
                        ct = f.HymnFormat.ContentType;
                        break;
                    case PackageType.Liturgy:
                        ct = f.LiturgyFormat.ContentType;
                        break;
                    case PackageType.Proper:
                        ct = f.ProperFormat.ContentType;
                        break;
                    case PackageType.Reading:
                        ct = f.ReadingFormat.ContentType;
                        break;
                    default:
                        ct = f.LiturgyFormat.ContentType;
                        break;
                }
                cn = lep.GetContentName(ct);
            } else {
                cn = SelectedContentName;
                if (!lep.Package.ContainsName(cn))
                    cn = lep.GetContentName(cn.Type);
            }
            // When the service stylesheet forces text, a null result or any type other than empty,
            // title or text is replaced by lep's text content name.
            Service service = Owner;
            Stylesheet sty = service == null ? null : service.Stylesheet;
            if (sty != null && sty.Values.ForceText && (cn == null || (cn.Type != ContentType.Empty && cn.Type != ContentType.Title && cn.Type != ContentType.Text)))
                cn = lep.GetContentName(ContentType.Text);
            return cn;
        }

        /// <summary>
        /// The template package supplies content names when UseTemplatePackage is set and a
        /// template package exists; otherwise the actual selected package does.
        /// </summary>
        public LiturgyElementPackage GetContentNameSupplyingPackage()
        {
            LiturgyElementPackage p;
            if (UseTemplatePackage && (p = ActualTemplatePackage) != null)
                return p;
            return ActualSelectedPackage;
        }

        /// <summary>
        /// Each attribute is written only when it differs from its default: an empty GUID, no
        /// excluded times, or the default caption style.
        /// </summary>
        protected override XmlAttributeCollection ToAttributes()
        {
            XmlAttributeCollection xac = base.ToAttributes();
            xac.AddAttributeIf("SlideTemplateID", slideTemplateID.ToString(), slideTemplateID != Guid.Empty);
            xac.AddAttributeIf("ExcludedTimes", excludedTimes, excludedTimes.Length > 0);
            xac.AddAttributeIf("SlideCaptionStyle", slideCaptionStyle.ToString(), slideCaptionStyle != SlideCaptionStyle.Default);
            xac.AddAttributeIf("PsalmToneID", psalmToneID, !psalmToneID.Equals(Guid.Empty));
            return xac;
        }

        /// <summary>
        /// Reading PsalmToneID clears the cached psalmTone so it is looked up again from the new
        /// ID; a value that fails to parse falls through to the base reader.
        /// </summary>
        protected override bool TryReadingAttribute(XmlAttribute attribute)
        {
            switch (attribute.Name) {
                case "ExcludedTimes":
                    return attribute.TryParseStrings(ref excludedTimes);
                case "PsalmToneID":
                    if (attribute.TryParseGuid(ref psalmToneID)) {
                        psalmTone = null;
                        return true;
                    }
                    break;
                case "SlideCaptionStyle":
                    return attribute.TryParseEnum<SlideCaptionStyle>(ref slideCaptionStyle);
                case "SlideTemplateID":
                    return attribute.TryParseGuid(ref slideTemplateID);
            }
            return base.TryReadingAttribute(attribute);
        }

        protected override Dictionary<string, IXmlCollection> Collections {
            get {
                Dictionary<string, IXmlCollection> results = base.Collections;
                return results;
            }
        }

        /// <summary>
        /// Adds SelectedPackage to the serialised properties; GetProperty returns the custom
        /// package under that name, and TrySettingProperty rebuilds it on load.
        /// </summary>
        protected override List<string> Properties {
            get {
                List<string> results = base.Properties;
                results.Add("SelectedPackage");
                return results;
            }
        }

        protected override IXmlObject GetProperty(string name)
        {
            IXmlObject result = base.GetProperty(name);
            if (result != null)
                return result;
            switch (name) {
                case "SelectedPackage":
                	return selectedPackage;
            }
            return null;
        }

        /// <summary>
        /// On load the package is created from typeName, with the context as its module record. It
        /// is attached even when creation fails, and OnSetPackageOnInit runs only on success.
        /// </summary>
        protected override bool TrySettingProperty(string name, string typeName, object context, out IXmlObject o)
        {
            if (base.TrySettingProperty(name, typeName, context, out o))
                return true;
            switch (name) {
                case "SelectedPackage":
                    bool b = LiturgyElementPackage.TryCreatingPackage(typeName, context as IModuleRecord, out selectedPackage);
                    AttachLiturgyElementPackage(selectedPackage);
                    o = selectedPackage;
                    if (b) {
                        OnSetPackageOnInit();
                        return true;
                    }
                    return false;
            }
            o = null;
            return false;
        }

        /// <summary>
        /// A non-empty psalm tone is pushed last, so it sits on top of the base templates in the
        /// stack.
        /// </summary>
        protected override void PopulateTemplateStack(Stack<LiturgyElementPackage> stack)
        {
            base.PopulateTemplateStack(stack);
            PsalmTone pt = PsalmTone;
            if (pt != null && pt != PsalmTone.Empty)
                stack.Push(new LiturgyElementPackage(pt.ToPackage()));
        }

        /// <summary>
        /// Raises changes from inside the custom package as this element's own
        /// after-package-changed event.
        /// </summary>
        internal void custompackage_Changed(object sender, EventArgs e)
        {
            OnAfterPackageChanged(e);
        }

        protected override System.Windows.UIElement CreateVisual()
        {
            return new ServiceElementVisual(this);
        }

        /// <summary>
        /// Attaching and detaching keep the custom package bound to the same record as the element,
        /// then refresh the owner.
        /// </summary>
        protected override void OnAttached(RecordEventArgs e)
        {
            base.OnAttached(e);
            if (selectedPackage != null)
                selectedPackage.Attach(Record);
            SetOwner();
        }

        protected override void OnDetached(RecordEventArgs e)
        {
            base.OnDetached(e);
            if (selectedPackage != null)
                selectedPackage.Detach();
            SetOwner();
        }

        /// <summary>
        /// Reloads lectionary data from the record when it is a Service, and subscribes to that
        /// service's field changes.
        /// </summary>
        private void SetOwner()
        {
            Service owner = Record as Service;
            LoadLectionaryData(owner);
            if (owner != null)
                owner.AfterFieldChanged += owner_AfterFieldChanged;
        }

        /// <summary>
        /// The owning service is consulted first, and its cancel decision is copied back before the
        /// base handlers run. If the change is still allowed during a suggested-package selection,
        /// the custom package is dropped so SelectedPackage falls back to the base.
        /// </summary>
        protected override void OnBeforePackageChanged(PackageCancelEventArgs e)
        {
            if (Owner != null) {
                StaticPackageCancelEventArgs e2 = new StaticPackageCancelEventArgs(this, e);
                Owner.OnBeforeStaticPackageChanged(e2);
                e.Cancel = e2.Cancel;
            }

            base.OnBeforePackageChanged(e);

            if (_eraseSelectedPackageIfPackageChangeNoCanceled && !e.Cancel)
                selectedPackage = null;
        }

        /// <summary>
        /// A change to the service's permissions field counts as a XAML change, since the
        /// Permissions property reads the owner's permissions.
        /// </summary>
        void owner_AfterFieldChanged(object sender, RecordFieldChangedEventArgs e)
        {
            if (e.Field.Equals("permissions"))
                OnXamlChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Changes to psalm tone or caption style always alter the rendered XAML; other property
        /// names are left to the base.
        /// </summary>
        protected override bool? DoesPropertyChangeIndicateXamlChange(string propertyName)
        {
            switch (propertyName) {
                case "PsalmTone":
                case "SlideCaptionStyle":
                    return true;
            }
            return base.DoesPropertyChangeIndicateXamlChange(propertyName);
        }
    }
}
