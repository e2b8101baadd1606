/*
 * A SQL Server CLR aggregate that joins every non-null string value end to end with no separator.
 * Init must create the builder before Accumulate or Merge run, and Write and Read carry the
 * partial result between calls as a single string.
 */
using System;
using System.Text;
using System.IO;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

[Serializable]
[SqlUserDefinedAggregate(Format.UserDefined, IsInvariantToNulls = true, IsInvariantToDuplicates = false, IsInvariantToOrder = false, IsNullIfEmpty = true, MaxByteSize = 8000)]
public struct ConcatA : IBinarySerialize
{
    private StringBuilder returnString;
    
    public void Init()
    {
        this.returnString = new StringBuilder();
    }

    public void Accumulate(SqlString Value)
    {
        if (Value.IsNull) { return; }
        
        this.returnString.Append(Value.Value);
    }
    
    public void Merge(ConcatA Group)
    {
        // The other group's text goes after this one's, so the result's order follows the order in
        // which the groups are merged.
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
