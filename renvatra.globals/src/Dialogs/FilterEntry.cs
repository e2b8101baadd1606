/*
 * A file-type filter entry whose ToString yields display text, then a NUL, then the
 * semicolon-joined patterns, then another NUL. Extensions are given without the dot and prefixed
 * with "*." when written.
 */
using System.Text;

namespace RENVATRA.Dialogs
    {
    public class FilterEntry
        {
        private string display;
        private string[] extensions;

        /// <summary>
        /// Builds a new entry on each call, and its ToString gives "All files (*.*)\0*.*\0".
        /// </summary>
        public static FilterEntry AllFiles
            {
            get {
                return new FilterEntry("All files", new[] { "*" }, true);
                }
            }

        public string Display
            {
            get { return display; }
            }

        public string[] Extensions
            {
            get { return extensions; }
            }

        private bool showExtensionsInDisplay = true;

        public FilterEntry(string display, string[] extensions, bool showExtensionsInDisplay)
            {
            this.display = display;
            this.extensions = extensions;
            this.showExtensionsInDisplay = showExtensionsInDisplay;
            }

        public override string ToString()
            {
            StringBuilder s = new StringBuilder();

            s.Append(display);

            // Example: display "Text" with extensions "txt" and "log" gives "Text (*.txt; *.log)";
            // the pattern part after the NUL is "*.txt;*.log", with no spaces.
            if (showExtensionsInDisplay)
                {
                s.Append(" (");
                for (int i = 0; i < extensions.Length; i++)
                    {
                    if (i > 0) s.Append("; ");
                    s.Append("*.");
                    s.Append(extensions[i]);
                    }
                s.Append(")");
                }

            // The pattern section is written even when the display hides extensions.
            s.Append("\0");
            for (int i = 0; i < extensions.Length; i++)
                {
                if (i > 0) s.Append(";");
                s.Append("*.");
                s.Append(extensions[i]);
                }

            s.Append("\0");
            return s.ToString();
            }
        }
    }
