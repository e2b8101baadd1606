/*
 * Names the text formats that output can be produced in.
 */
namespace RENVATRA
{
    public enum OutputFormat
    {
        Xaml,
        Rtf,
        UnicodeText,
        PlainText,
    }
}
