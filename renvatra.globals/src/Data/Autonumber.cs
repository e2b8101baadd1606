/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
namespace RENVATRA.Data
{
    public class Autonumber
    {
        public Autonumber()
        {
        }
    }
}
