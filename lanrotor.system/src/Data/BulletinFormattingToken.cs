/*
 * Declares a FormattingToken subtype for bulletins that adds no members.
 */
using RENVATRA.Controls;

namespace LANROTOR.Data
{
    public class BulletinFormattingToken : FormattingToken
    {
        public BulletinFormattingToken()
            : base()
        {
        }
    }
}
