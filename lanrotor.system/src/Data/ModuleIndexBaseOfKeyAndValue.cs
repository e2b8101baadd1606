/*
 * Adapts IndexBase to a module: the module is cast to IDatabase for the base class and also kept
 * to answer IModuleTable.Module. keyName is passed both in a one-element array and as the key
 * name.
 */
using System.Collections.Generic;
using RENVATRA.Data;

namespace LANROTOR.Data
{
    public abstract class ModuleIndexBase<TKey, TValue> : IndexBase<TKey, TValue>, IModuleTable
    {
        private IModule module;

        public ModuleIndexBase(IModule module, RecordFieldSchema[] schema, string tableName, string keyName, string valueName)
            : base((IDatabase)module, schema, new string[] { keyName }, tableName, keyName, valueName)
        {
            this.module = module;
        }

        /// <summary>
        /// Lets code in the same assembly call InsertValue from outside the class.
        /// </summary>
        internal void ExposedAddValue(TKey key, List<TValue> value)
        {
            this.InsertValue(key, value);
        }

        #region IModuleTable Members

        IModule IModuleTable.Module
        {
            get { return this.module; }
        }

        #endregion
    }
}
