/*
 * Values are spaced by 10, so a new level can fit between two.
 */
namespace RENVATRA.Data
{
    public enum ImportPriority
    {
        Early = 10,
        Normal = 20,
        Late = 30,
    }
}
