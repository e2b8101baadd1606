/*
 * Builds a keyed index that keeps, for each key, a list of referenced objects, either packages or
 * module records, each carrying the hits found for it. Every add wraps its target in an
 * ObjectReference and merges it into the key's list. An entry with the same record and package ID
 * gains the hit; otherwise a new entry is appended, and a key seen for the first time gets a new
 * one-entry list.
 */
using System.Collections.Generic;
using RENVATRA.Data;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data.Indexing
{
    public class ObjectIndexBase<KeyT> : Index<KeyT, iValue>
    {
        #region Public Methods
        public void AddObjectHit(KeyT key, IPackage package, iHit hit)
        {
            AddObjectHit(key, new ObjectReference(package), hit);
        }

        public void AddObjectHit(KeyT key, IModuleRecord record, iHit hit)
        {
            AddObjectHit(key, new ObjectReference(record), hit);
        }

        public void AddObjectHit(KeyT key, ObjectReference objectReference, iHit hit)
        {
            // A null reference is dropped silently, so neither an entry nor a key is created.
            if (objectReference == null)
                return;

            bool found = false;

            iValue current;
            List<iValue> objectList;

            if (Contains(key))
            {
                objectList = this[key];
                for (int i = 0; i < objectList.Count; i++)
                {
                    current = objectList[i];
                    // Equality compares only the record and package IDs, so separately created
                    // references to the same object merge into one entry.
                    if (current.Equals(objectReference))
                    {
                        found = true;
                        current.Hits.Add(hit);
                        break;
                    }
                }

                if (!found)
                {
                    current = new iValue(objectReference, hit);
                    objectList.Add(current);
                }
            }
            else
            {
                current = new iValue(objectReference, hit);
                objectList = new List<iValue>();
                objectList.Add(current);
                this[key] = objectList;
            }
        }
        #endregion
    }
}
