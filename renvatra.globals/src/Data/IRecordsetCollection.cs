using System.Collections.Generic;

namespace RENVATRA.Data {
  /// <summary>A collection of <see cref="IRecordset"/> instances</summary>
  public class IRecordsetCollection : List<IRecordset> {
    /// <summary>Constructor</summary>
    /// <param name="tables">the contents of the collection</param>
    internal IRecordsetCollection(params IRecordset[] tables) {
      // Tables are added in the order given; an empty argument list leaves the collection empty.
      foreach (IRecordset table in tables) Add(table);
    }
  }
}
