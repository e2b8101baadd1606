/*
 * Index kinds stored in one byte; Heap is zero and the default.
 */
namespace RENVATRA.Data
{
    public enum SqlIndexType : byte
    {
        Heap,
        Clustered,
        Nonclustered,
        XML,
    }
}
