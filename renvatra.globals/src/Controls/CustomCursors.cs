/*
 * Exposes two cursors built once from embedded resource bytes.
 */
using System.IO;
using System.Windows.Input;

namespace RENVATRA.Controls
{
    public static class CustomCursors
    {
        private static Cursor handGrip;
        public static Cursor HandGrip { get { return handGrip; } }

        private static Cursor handOpen;
        public static Cursor HandOpen { get { return handOpen; } }

        /// <summary>
        /// Runs once, before the class is first used, so both properties hand out the same Cursor
        /// instances for the life of the process.
        /// </summary>
        static CustomCursors()
        {
            MemoryStream ms;

            ms = new MemoryStream(Properties.Resources.curHandGrip);
            handGrip = new Cursor(ms);

            ms = new MemoryStream(Properties.Resources.curHandOpen);
            handOpen = new Cursor(ms);
        }
    }
}
