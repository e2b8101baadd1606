/*
 * Gathers the program's shared shapes: install-info fields, change and combine kinds, unit
 * choices, update paths, node-tree and transaction contracts, and handler delegates. None of it
 * holds logic, so behaviour lives in the types that implement these interfaces or fill in these
 * values.
 */
using System.Collections;
using System.Collections.Generic;

namespace RENVATRA
{
    public struct AppInstallationInformation
    {
        public string displayName;
        public string displayVersion;
        public string installLocation;
        public string installSource;
    }

    public enum CollectionChangeType
    {
        Added,
        Removed,
        Replaced
    }

    public delegate void CollectionChangedEventHandler(object sender, CollectionChangedEventArgs e);

    public enum CollectionCombineMode
    {
        Or,
        And,
        Not
    }

    public enum DisplayUnits
    {
        None,
        Word,
        Abbreviation
    }

    /// <summary>
    /// An implementer must be a full non-generic IList and also expose CollectionChanged for
    /// subscribers.
    /// </summary>
    public interface IAssimilatingCollection : IList, ICollection, IEnumerable
    {
        event CollectionChangedEventHandler CollectionChanged;
    }

    public interface IComparable2
    {
        bool IsEqualTo(object obj);
    }

    /// <summary>
    /// Nodes can be replaced while Family is read-only, and INodeCollection adds a Parent
    /// back-reference, so a node tree can be walked both downward and upward.
    /// </summary>
    public interface INode
    {
        INodeCollection Nodes { get; set; }
        INodeCollection Family { get; }
    }

    public interface INodeCollection : IList<INode>, ICollection<INode>, IEnumerable<INode>, IEnumerable
    {
        INode Parent { get; }
    }

    public interface ISupportsTransactions
    {
        void BeginChanges();
        void CommitChanges();
        void RevertChanges();
    }

    /// <summary>
    /// Inherits BeginChanges, CommitChanges and RevertChanges, so an implementer supplies that trio
    /// alongside the proxy fields.
    /// </summary>
    public interface IProxySettings : ISupportsTransactions
    {
        bool ProxyUseProxy { get; set; }
        string ProxyHost { get; set; }
        int ProxyPort { get; set; }
        bool ProxyLogin { get; set; }
        string ProxyUsername { get; set; }
        string ProxyPassword { get; set; }
        string[] ProxyBypassList { get; set; }
    }

    public delegate void ObjectChangedEventHandler(object sender, ObjectChangedEventArgs e);

    public enum SizeInBytesUnits
    {
        Bytes,
        Kilobytes,
        Megabytes,
        Gigabytes
    }

    /// <summary>
    /// Explicit values fix the order Internal &lt; Beta &lt; Release at 0 to 2. The two negative
    /// members sit below all of them, so a test such as value &gt;= Internal excludes Deactivated
    /// and Unknown.
    /// </summary>
    public enum UpdatePath
    {
        Deactivated = -2,
        Unknown = -1,
        Internal = 0,
        Beta = 1,
        Release = 2
    }

    public delegate void ValueChangedEventHandler<T>(object sender, ValueChangedEventArgs<T> e);

    /// <summary>
    /// Unlike the other delegates here, this one takes no sender, only the args.
    /// </summary>
    public delegate void KeyboardHookEventHandler(KeyboardHookEventArgs e);
}
