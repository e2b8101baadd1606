/*
 * Extends the attachable collection with property-change relaying and a default XML object shape.
 * Each entering item has its PropertyChanged hooked, and those events come back out as
 * ItemPropertyChanged carrying the item as sender. Both that event and the collection's own
 * PropertyChanged also go through OnObjectChanged, so record-level listeners hear about them. The
 * IXmlObject and IXmlCollection members are implemented explicitly and forward to protected
 * virtuals. By default these expose no attributes or properties and present the collection itself
 * as its single collection, "Children". XmlObjectCollection adds creating new items by matching a
 * type name.
 */
using System;
using RENVATRA.Xml;
using System.Collections.Generic;

namespace RENVATRA.Data
{
    public abstract class XmlObjectCollectionBase<T>
        : AttachableCollectionBase<T>, IXmlCollection
        where T : IXmlObject
    {

        #region PropertyChanged Members

        private event System.ComponentModel.PropertyChangedEventHandler _propertyChanged;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        private ItemPropertyChangedEventHandler _itemPropertyChanged;
        public event ItemPropertyChangedEventHandler ItemPropertyChanged
        {
            add { _itemPropertyChanged += value; }
            remove { _itemPropertyChanged -= value; }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_propertyChanged != null) _propertyChanged(this, e);
            // Every property change also counts as an object change, which raises Changed and the
            // record-field notification from the base.
            OnObjectChanged();
        }
        protected virtual void OnItemPropertyChanged(ItemPropertyChangedEventArgs e)
        {
            if (_itemPropertyChanged != null) _itemPropertyChanged(this, e);
            OnObjectChanged();
        }
        private void item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The original sender is kept so listeners can tell which item changed; the property
            // name is copied across.
            OnItemPropertyChanged(new ItemPropertyChangedEventArgs(sender, e.PropertyName));
        }

        #endregion

        #region AssimilatingList Members

        protected override void Assimilate(T item)
        {
            // The base call runs first, so the item is attached and hooked for record-field
            // changes before property events are wired.
            base.Assimilate(item);

            // add event hookups
            if (item != null)
            {
                // The null check guards against null items, which a reference-type T allows.
                item.PropertyChanged += item_PropertyChanged;
            }
        }
        protected override void Unassimilate(T item)
        {
            base.Unassimilate(item);

            // remove event hookups
            if (item != null)
            {
                item.PropertyChanged -= item_PropertyChanged;
            }
        }

        #endregion

        #region IXmlCollection Members
        bool IXmlCollection.TryAppendingType(string typeName, object context, out IXmlObject newObject) { return TryAppendingType(typeName, context, out newObject); }
        protected abstract bool TryAppendingType(string typeName, object context, out IXmlObject newObject);
        #endregion

        #region IXmlObject Members

        XmlAttributeCollection IXmlObject.ToAttributes() { return ToAttributes(); }
        bool IXmlObject.TryReadingAttribute(XmlAttribute attribute)
        {
            // An exception from an override is logged with its message and turned into false, so a
            // failing attribute reports as unread instead of propagating to the caller.
            try { return TryReadingAttribute(attribute); }
            catch (Exception ex)
            {
                AppUtilities.AppLog.WriteLine("XmlObjectCollectionBase.TryReadingAttribute: " + ex.Message);
                return false;
            }
        }
        Dictionary<String, IXmlCollection> IXmlObject.Collections { get { return Collections; } }
        List<string> IXmlObject.Properties { get { return Properties; } }
        IXmlObject IXmlObject.GetProperty(string name) { return GetProperty(name); }
        bool IXmlObject.TrySettingProperty(string name, string typeName, object context, out IXmlObject o) { return TrySettingProperty(name, typeName, context, out o); }
        List<string> IXmlObject.UnparsedProperties { get { return UnparsedProperties; } }
        string IXmlObject.GetUnparsedProperty(string name) { return GetUnparsedProperty(name); }
        bool IXmlObject.TrySettingUnparsedProperty(string name, string text) { return TrySettingUnparsedProperty(name, text); }
        string IXmlObject.DefaultProperty { get { return DefaultProperty; } }

        protected virtual XmlAttributeCollection ToAttributes() { return new XmlAttributeCollection(); }
        protected virtual bool TryReadingAttribute(XmlAttribute attribute) { return false; }
        /// <summary>
        /// A new dictionary is built on each read, mapping "Children" to this collection, so by
        /// default child objects go into the collection itself. Overrides can add or rename
        /// entries.
        /// </summary>
        protected virtual Dictionary<string, IXmlCollection> Collections { get { return new Dictionary<string, IXmlCollection>() { { "Children", this } }; } }
        protected virtual List<string> Properties { get { return new List<string>(); } }
        protected virtual IXmlObject GetProperty(string name) { return null; }
        protected virtual bool TrySettingProperty(string name, string typeName, object context, out IXmlObject o) { o = null; return false; }
        protected virtual List<string> UnparsedProperties { get { return new List<string>(); } }
        protected virtual string GetUnparsedProperty(string name) { return null; }
        protected virtual bool TrySettingUnparsedProperty(string name, string text) { return false; }
        /// <summary>
        /// Matches the key used in Collections, so the default property and the default collection
        /// agree.
        /// </summary>
        protected virtual string DefaultProperty { get { return "Children"; } }

        #endregion
    }

    public class XmlObjectCollection<T> : XmlObjectCollectionBase<T>
        where T : IXmlObject, new()
    {
        protected override bool TryAppendingType(string typeName, object context, out IXmlObject newObject)
        {
            // Compares against T's short type name, ordinal and case-sensitive. With T named Foo,
            // "Foo" succeeds, while "foo" or a namespace-qualified name fails. The context
            // argument is not used here.
            if (!typeof(T).Name.Equals(typeName))
            {
                newObject = null;
                return false;
            }

            T obj;
            // default(T) is non-null only for value types. A value-type T gets its default value,
            // while a reference type gets a fresh instance from its parameterless constructor.
            if (default(T) != null)
            {
                obj = default(T);
            }
            else
            {
                // T is neither a value type nor a nullable type. It is a reference type, and at runtime,
                // it may be initialized to any reference type:
                obj = new T();
            }

            // The new object is added to this collection before it is returned, so a true result
            // means it is already a member.
            Add(obj);

            newObject = obj;
            return true;
        }
    }
}
