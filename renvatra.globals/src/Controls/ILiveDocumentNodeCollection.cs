namespace RENVATRA.Controls
{
    /// <summary>
    /// The nodes of a live document in document order, as a LiveDocumentViewer shows them;
    /// CollectionChanged tells the viewer when nodes come and go.
    /// </summary>
    public interface ILiveDocumentNodeCollection : IAssimilatingCollection<ILiveDocumentNode>
    {
    }
}
