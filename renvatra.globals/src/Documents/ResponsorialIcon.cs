using System.ComponentModel;

namespace RENVATRA.Documents
{
    /// <summary>
    /// Name of a Responsorial instruction.
    /// </summary>
    [TypeConverter(typeof(ResponsorialIconTypeConverter))]
    public enum ResponsorialIcon
    {
        /// <summary>
        /// Names are used as written, converted by the type converter.
        /// </summary>
        P,
        C,
        L,
        R,
        A,
        I,
        II,
    }
}
