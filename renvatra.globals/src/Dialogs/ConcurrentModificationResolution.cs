/*
 * Choices after a concurrent change: Load, Save or Cancel; Load is the default.
 */
namespace RENVATRA.Dialogs
{
    public enum ConcurrentModificationResolution
    {
        Load,
        Save,
        Cancel
    }
}
