using System.Collections.Generic;
using System.Text;

namespace System.Diagnostics {
    /// <summary>
    /// A collection of traced methods from a stack trace. Includes module/project information.
    /// </summary>
    public class TracedMethodCollection : List<TracedMethod> {
        private TracedMethod originalCallingMethod;
        private String moduleName;
        private String modulePath;
        #region Constructor
        /// <summary>
        /// Captures the module of the frame that builds the collection, so the HTML and XAML output
        /// can grey out frames from other modules. Every filtered copy is built here, so it carries
        /// the same reference method.
        /// </summary>
        private TracedMethodCollection(TracedMethod originalCallingMethod) {
            this.originalCallingMethod = originalCallingMethod;
            // Frame 0 of a fresh trace is this constructor, so moduleName and modulePath name the
            // module holding this class, not the caller's module.
            TracedMethod current = new TracedMethod(new StackTrace().GetFrame(0));
            moduleName = current.ModuleName;
            modulePath = current.ModulePath;
        }
        /// <summary>
        /// Frame 0 becomes the reference method and is not added to the list, so a captured trace
        /// never includes the frame that asked for it.
        /// </summary>
        internal TracedMethodCollection(StackTrace stackTrace) : this(new TracedMethod(stackTrace.GetFrame(0))) {
            StackFrame[] frames = stackTrace.GetFrames();
            // Starts at 1 because frame 0 is kept only as the reference for the scoping filters.
            for (Int32 i = 1; i < frames.Length; i++) {
                Add(new TracedMethod(frames[i]));
            }
        }
        /// <summary>
        /// constructor for creating a new <see cref="TracedMethodCollection"/> from
        /// an exception object
        /// </summary>
        public TracedMethodCollection(Exception ex) {
            // The true argument asks for file and line information, which is only present when
            // symbols can be found.
            StackTrace trace = new StackTrace(ex, true);
            StackFrame[] frames = trace.GetFrames();
            // Unlike the StackTrace constructor, frame 0 is kept here because it is the method
            // that threw.
            for (Int32 i = 0; i < frames.Length; i++) {
                Add(new TracedMethod(frames[i]));
            }
            // Throws when the trace has no frames; an exception that was never thrown has no
            // frames to read.
            originalCallingMethod = this[0];
        }
        #endregion
        #region Scoping
        /// <summary>
        /// Returns The calling methods outside of this class.
        /// </summary>
        public TracedMethodCollection OutsideThisClass {
            get {
                // The new collection keeps the same reference method, so further filters on it
                // still compare against the original caller and not its own first entry.
                TracedMethodCollection newCollection = new TracedMethodCollection(originalCallingMethod);
                for (Int32 i = 0; i < Count; i++) {
                    TracedMethod currentmethod = this[i];
                    // Compares by name text, so two classes with the same short name are treated
                    // as one.
                    if (!currentmethod.Class.Equals(this.originalCallingMethod.Class)) {
                        newCollection.Add(currentmethod);
                    }
                }
                return newCollection;
            }
        }
        /// <summary>
        /// Returns The calling methods outside of this namespace.
        /// </summary>
        public TracedMethodCollection OutsideThisNamespace {
            get {
                TracedMethodCollection newCollection = new TracedMethodCollection(originalCallingMethod);
                for (Int32 i = 0; i < Count; i++) {
                    TracedMethod currentmethod = this[i];
                    if (!currentmethod.Namespace.Equals(this.originalCallingMethod.Namespace)) {
                        newCollection.Add(currentmethod);
                    }
                }
                return newCollection;
            }
        }
        /// <summary>
        /// Returns The calling methods outside of this module.
        /// </summary>
        public TracedMethodCollection OutsideThisModule {
            get {
                TracedMethodCollection newCollection = new TracedMethodCollection(originalCallingMethod);
                for (Int32 i = 0; i < Count; i++) {
                    TracedMethod currentmethod = this[i];
                    if (!currentmethod.ModuleName.Equals(this.originalCallingMethod.ModuleName)) {
                        newCollection.Add(currentmethod);
                    }
                }
                return newCollection;
            }
        }
        /// <summary>
        /// Returns The calling methods outside of this project.
        /// </summary>
        public TracedMethodCollection OutsideThisProject {
            get {
                TracedMethodCollection newCollection = new TracedMethodCollection(originalCallingMethod);
                for (Int32 i = 0; i < Count; i++) {
                    TracedMethod currentmethod = this[i];
                    // Module path stands for the project here: frames are kept when they come from
                    // a file other than the reference method's.
                    if (!currentmethod.ModulePath.Equals(this.originalCallingMethod.ModulePath)) {
                        newCollection.Add(currentmethod);
                    }
                }
                return newCollection;
            }
        }
        /// <summary>
        /// Returns The calling methods inside this class.
        /// </summary>
        public TracedMethodCollection WithinThisClass {
            get {
                TracedMethodCollection newCollection = new TracedMethodCollection(originalCallingMethod);
                for (Int32 i = 0; i < Count; i++) {
                    TracedMethod currentmethod = this[i];
                    if (currentmethod.Class.Equals(this.originalCallingMethod.Class)) {
                        newCollection.Add(this[i]);
                    }
                }
                return newCollection;
            }
        }
        /// <summary>
        /// Returns The calling methods inside this namespace.
        /// </summary>
        public TracedMethodCollection WithinThisNamespace {
            get {
                TracedMethodCollection newCollection = new TracedMethodCollection(originalCallingMethod);
                for (Int32 i = 0; i < Count; i++) {
                    TracedMethod currentmethod = this[i];
                    if (currentmethod.Namespace.Equals(this.originalCallingMethod.Namespace)) {
                        newCollection.Add(this[i]);
                    }
                }
                return newCollection;
            }
        }
        /// <summary>
        /// Returns The calling methods inside this module.
        /// </summary>
        public TracedMethodCollection WithinThisModule {
            get {
                TracedMethodCollection newCollection = new TracedMethodCollection(originalCallingMethod);
                for (Int32 i = 0; i < Count; i++) {
                    TracedMethod currentmethod = this[i];
                    if (currentmethod.ModuleName.Equals(this.originalCallingMethod.ModuleName)) {
                        newCollection.Add(this[i]);
                    }
                }
                return newCollection;
            }
        }
        /// <summary>
        /// Returns The calling methods inside this prject.
        /// </summary>
        public TracedMethodCollection WithinThisProject {
            get {
                TracedMethodCollection newCollection = new TracedMethodCollection(originalCallingMethod);
                for (Int32 i = 0; i < Count; i++) {
                    TracedMethod currentmethod = this[i];
                    if (currentmethod.ModulePath.Equals(this.originalCallingMethod.ModulePath)) {
                        newCollection.Add(this[i]);
                    }
                }
                return newCollection;
            }
        }
        #endregion
        /// <summary>
        /// Return the stack trace with overloads removed, so if a method
        /// has many overloads only the first will be included and the rest
        /// will be removed.
        /// </summary>
        public TracedMethodCollection WithoutOverloads {
            get {
                TracedMethodCollection newCollection = new TracedMethodCollection(originalCallingMethod);
                TracedMethod currentmethod;
                String fqn = "";
                for (Int32 i = 0; i < Count; i++) {
                    currentmethod = this[i];
                    // Overloads share class and name, so the key ignores parameters. For example,
                    // Foo.Bar(int) followed by Foo.Bar(string) keeps only the first of the two.
                    String fqn2 = currentmethod.Class + "." + currentmethod.Name;
                    // Only neighbouring frames are compared. A repeat of a method after another
                    // method comes between them is kept.
                    if (!fqn2.Equals(fqn)) {
                        newCollection.Add(currentmethod);
                    }
                    fqn = fqn2;
                }
                return newCollection;
            }
        }

        /// <summary>
        /// Limits the number of traced methods.
        /// </summary>
        public TracedMethodCollection Limit(Int32 limit) {
            TracedMethodCollection newCollection = new TracedMethodCollection(originalCallingMethod);
            // A limit of zero or less gives an empty collection, and a limit above Count returns
            // every frame.
            for (Int32 i = 0; i < Count && i < limit; i++) {
                newCollection.Add(this[i]);
            }
            return newCollection;
        }
        /// <summary>
        /// Gets a new collection limited by per class number.
        /// </summary>
        public TracedMethodCollection LimitPerClass(Int32 limit) {
            TracedMethodCollection newCollection = new TracedMethodCollection(originalCallingMethod);
            TracedMethod currentmethod;
            // Starts empty so the first frame always counts as a new class.
            String lastClass = "";
            Int32 overviewCount = 0;
            for (Int32 i = 0; i < Count; i++) {
                currentmethod = this[i];
                // Counts a run of consecutive frames from one class. A class that comes back later
                // in the trace starts a fresh run and may add more frames.
                if (currentmethod.Class.Equals(lastClass)) {
                    overviewCount++;
                } else {
                    overviewCount = 0;
                }
                // overviewCount is zero-based, so a limit of 2 keeps the first two frames of each
                // run, and a limit of zero or less keeps nothing.
                if (overviewCount < limit) {
                    newCollection.Add(currentmethod);
                }
                lastClass = currentmethod.Class;
            }
            return newCollection;
        }

        #region Custom Conversions
        /// <summary>
        /// Outputs the full stack trace information and writes it.
        /// </summary>
        public override String ToString() {
            return ToString(true, true);
        }
        /// <summary>
        /// Ouputs the full stack trace information and writes it, allowing for
        /// the namespace and line numbers to be included or not.
        /// </summary>
        public String ToString(Boolean showNamespace, Boolean showLineNumbers) {
            StringBuilder sb = new StringBuilder();
            for (Int32 i = 0; i < Count; i++) {
                sb.Append("\tat ");
                sb.Append(this[i].ToString(showNamespace, showLineNumbers));
                sb.AppendLine();
            }
            return sb.ToString();
        }
        /// <summary>
        /// Outputs the full stack trace information in an HTML form and writes it.
        /// </summary>
        public String ToHtml(Boolean showNamespace, Boolean showLineNumbers) {
            StringBuilder sb = new StringBuilder();
            for (Int32 i = 0; i < this.Count; i++) {
                TracedMethod currentmethod = this[i];
                // Frames outside the module that holds this class get a grey "at" and are passed
                // same=false so their text can be muted too.
                Boolean same = currentmethod.ModulePath.Equals(this.modulePath);
                if (same) {
                    sb.Append("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;at ");
                } else {
                    // Five non-breaking spaces keep the indent, because HTML collapses plain
                    // spaces.
                    sb.Append("<span style=\"color:#AAAAAA\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;at</span> ");
                }
                sb.Append(currentmethod.ToHtml(showNamespace, showLineNumbers, same));
                sb.Append("<br/>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// Outputs the full stack trace information in an XAML form and writes it.
        /// </summary>
        public String ToXaml(Boolean showNamespace, Boolean showLineNumbers) {
            StringBuilder sb = new StringBuilder();
            for (Int32 i = 0; i < Count; i++) {
                TracedMethod currentmethod = this[i];
                Boolean same = currentmethod.ModulePath.Equals(this.modulePath);
                if (same) {
                    // Each frame is its own Paragraph element, so the result is a list of siblings
                    // with no root. The caller has to wrap it, for example in a FlowDocument,
                    // before parsing.
                    sb.Append("<Paragraph>     at ");
                } else {
                    sb.Append("<Paragraph>     <Span Foreground=\"#AAAAAA\">at</Span> ");
                }
                sb.Append(currentmethod.ToXaml(showNamespace, showLineNumbers, same));
                sb.AppendLine("</Paragraph>");
            }
            return sb.ToString();
        }
        #endregion
    }
}
