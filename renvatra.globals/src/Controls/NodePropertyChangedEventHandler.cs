/*
 * Handler type of ITreeNodeCollection.NodePropertyChanged, receiving NodePropertyChangedEventArgs.
 */
namespace RENVATRA.Controls
{
    public delegate void NodePropertyChangedEventHandler(
        object sender, NodePropertyChangedEventArgs e);
}
