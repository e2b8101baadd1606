/*
 * Works the same way as the plain concatenation aggregate, but puts a comma between non-null
 * values. The builder's current length decides whether a separator is needed.
 */
using System;
using System.Text;
using System.IO;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

[Serializable]
[SqlUserDefinedAggregate(Format.UserDefined, IsInvariantToNulls = true, IsInvariantToDuplicates = false, IsInvariantToOrder = false, IsNullIfEmpty = true, MaxByteSize = 8000)]
public struct ConcatCSV : IBinarySerialize
{
    private StringBuilder returnString;
    
    public void Init()
    {
        this.returnString = new StringBuilder();
    }

    public void Accumulate(SqlString Value)
    {
        if (Value.IsNull) { return; }
        
        // With values "a" then "b" the result is "a,b". An empty first value leaves the length at
        // 0, so no comma is written for it.
        if (this.returnString.Length > 0) { this.returnString.Append(","); };

        this.returnString.Append(Value.Value);
    }
    
    public void Merge(ConcatCSV Group)
    {
        // The comma is added only when both sides hold text, so merging with an empty group adds
        // no stray comma: "a" merged with "b" gives "a,b".
        if (this.returnString.Length > 0 && Group.returnString.Length > 0) { this.returnString.Append(","); }

        this.returnString.Append(Group.returnString.ToString());
    }

    public SqlString Terminate()
    {
        return new SqlString(returnString.ToString());
    }

    public void Read(BinaryReader r)
    {
        this.returnString = new StringBuilder(r.ReadString());
    }

    public void Write(BinaryWriter w)
    {
        w.Write(this.returnString.ToString());
    }
};
