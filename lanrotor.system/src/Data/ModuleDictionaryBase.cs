/*
 * Extends DictionaryBase with the module that owns the table and reports it through
 * IModuleTable.Module. ExposedAddValue lets code in this assembly add entries through the base
 * class's protected InsertValue.
 */
using System.Collections;
using RENVATRA.Data;

namespace LANROTOR.Data
{
    public abstract class ModuleDictionaryBase<TKey, TValue>: DictionaryBase<TKey, TValue>, IModuleTable
    {
        #region Constructors
        public ModuleDictionaryBase(IModule module,
          RecordFieldSchema[] schema, string tableName,
          string keyName, string valueName) :
          base(module, schema, tableName, keyName, valueName)
        {
            // The module is also passed to the base class; this copy serves the interface
            // property.
            this.module = module;
        }
        #endregion
        #region ExposedAddValue
        internal void ExposedAddValue(TKey key, TValue value)
        {
            this.InsertValue(key, value);
        }
        #endregion
        #region IModuleTable Members
        IModule IModuleTable.Module {
            get { return this.module; }
        }
        #endregion
        #region Storage
        private IModule module;
        #endregion
    }
}
