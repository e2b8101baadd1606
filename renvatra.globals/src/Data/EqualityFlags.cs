/*
 * Bit flags for comparisons; combine them with OR, e.g. IgnoreListOrder | UseIComparable2 is 3.
 */
using System;

namespace RENVATRA.Data
{
    [Flags]
    public enum EqualityFlags
    {
        Default = 0,
        IgnoreListOrder = 1,
        UseIComparable2 = 2
    }
}
