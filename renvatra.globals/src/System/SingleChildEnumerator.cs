/*
 * Enumerates at most one object: one item for a non-null child, none for null. MoveNext advances
 * the index from -1 and compares it with the count. Current yields the child only at index 0,
 * otherwise null.
 */
using System.Collections;
using System.Collections.Generic;

namespace System
{
    public class SingleChildEnumerator
        : IEnumerator
    {
        private object _child;
        private int _index = -1;
        private int _count;

        internal SingleChildEnumerator(object Child)
        {
            _child = Child;
            _count = Child == null ? 0 : 1;
        }

        bool IEnumerator.MoveNext()
        {
            _index++;
            return (_index < _count);
        }

        void IEnumerator.Reset()
        {
            _index = -1;
        }

        object IEnumerator.Current
        {
            get
            {
                if (_index != 0)
                {
                    return null;
                }

                return _child;
            }
        }
    }
}
