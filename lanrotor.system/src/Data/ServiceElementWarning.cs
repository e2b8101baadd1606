using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LANROTOR.Data
{
    /// <summary>
    /// A warning reported by a service element.
    /// </summary>
    public class ServiceElementWarning
    {
        /// <summary>
        /// The constructor is private, so instances come only from Generate, and Lines is never
        /// null.
        /// </summary>
        private ServiceElementWarning()
        {
            Lines = new List<string>();
        }

        /// <summary>
        /// Gets an optional caption for the warning.
        /// </summary>
        public string Caption { get; set; }
        
        /// <summary>
        /// Gets the lines that comprise the warning.
        /// </summary>
        public List<string> Lines { get; private set; }

        /// <summary>
        /// Create a warning object.
        /// </summary>
        /// <param name="caption">Caption</param>
        /// <param name="lines">Lines</param>
        public static ServiceElementWarning Generate(string caption, params string[] lines)
        {
            ServiceElementWarning sew = new ServiceElementWarning();
            sew.Caption = caption;
            // No lines gives an empty list; an explicitly null array makes AddRange throw.
            sew.Lines.AddRange(lines);
            return sew;
        }

        /// <summary>
        /// Get the service element warning as a tooltip.
        /// </summary>
        /// <returns>The service element warning as a tooltip</returns>
        public TextBlock ToTextBlock()
        {
            TextBlock tb = new TextBlock();
            tb.Margin = new Thickness(2);
            // The caption is always the first, bold line, and each of Lines follows after a line
            // break.
            tb.Inlines.Add(new Bold(new Run(Caption)));
            foreach (string line in Lines) {
                tb.Inlines.Add(new LineBreak());
                tb.Inlines.Add(line);
            }
            return tb;
        }
    }
}
