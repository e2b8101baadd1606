/*
 * Extends a reading package with an antiphon, held as a nested BmlPackage and exposed as its Bml
 * text through AntiphonBml. The nested package is serialized as the child property
 * "AntiphonPackage". It is attached to the same record as this package, both when this package is
 * attached and when the nested package is replaced during reading.
 */
namespace LANROTOR.Data.Packages
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using RENVATRA;
    using RENVATRA.Data;
    #endregion

    /// <summary>
    /// Represents psalm package for a document.
    /// </summary>
    public class PsalmPackage : ReadingPackage
    {
        #region Private Fields
        private BmlPackage antiphonPackage;
        #endregion
        #region Constructors
        /// <summary>
        /// Instantiates a new empty psalm package.
        /// </summary>
        public PsalmPackage() : base()
        {
            // Created here so AntiphonBml can be read and written on a new package before anything
            // is loaded or attached.
            antiphonPackage = PackageBase<BmlPackage>.Create();
        }
        #endregion
        #region Public Static Methods
        /// <summary>
        /// Creates a new psalm package from scratch.
        /// </summary>
        public new static PsalmPackage Create()
        {
            PsalmPackage package = new PsalmPackage();
            package.OnInstantiateNew();
            return package;
        }
        public new static PsalmPackage Create(string name)
        {
            PsalmPackage package = Create();
            package.Name = name;
            return package;
        }
        /// <summary>
        /// Each overload builds on the one above it. Create() runs OnInstantiateNew, Create(name)
        /// then sets Name, and this one then stores antiphonXaml as the nested package's Bml.
        /// </summary>
        public static PsalmPackage Create(string name, string antiphonXaml)
        {
            PsalmPackage package = Create(name);
            package.AntiphonBml = antiphonXaml;
            return package;
        }
        #endregion
        #region Public Properties
        public IPackage AntiphonPackage
        {
            get { return antiphonPackage; }
        }
        public string AntiphonBml
        {
            get { return antiphonPackage.Bml; }
            set { antiphonPackage.Bml = value; }
        }
        #endregion
        #region Protected Methods
        protected override List<string> Properties
        {
            get
            {
                var list = base.Properties;
                list.Add("AntiphonPackage");
                return list;
            }
        }
        protected override IXmlObject GetProperty(string name)
        {
            if (name == "AntiphonPackage")
                return antiphonPackage;
            else
                return base.GetProperty(name);
        }
        protected override bool TrySettingProperty(string name, string typeName, object context, out IXmlObject o)
        {
            if (name.Equals("AntiphonPackage"))
                if (typeName.Equals("BmlPackage"))
                {
                    // Reading replaces the antiphon package with a fresh one and returns it in o
                    // for the serializer to fill. If this package is already attached, OnAttached
                    // has already run, so the new package is attached to the same record here.
                    antiphonPackage = new BmlPackage();
                    if (IsAttached)
                        antiphonPackage.Attach(Record);
                    o = antiphonPackage;
                    return true;
                }
                else
                {
                    // Any other type name for this property is refused, and no object is returned.
                    o = null;
                    return false;
                }
            else
                return base.TrySettingProperty(name, typeName, context, out o);
        }
        #endregion
        #region AttachableObjectBase Members
        protected override void OnAttached(RecordEventArgs e)
        {
            base.OnAttached(e);
            // The nested antiphon package follows this package onto the same record.
            antiphonPackage.Attach(e.Record);
        }
        #endregion
    }
}
