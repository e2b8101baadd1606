/*
 * Captures a stack frame's method identity and source position once, in the constructor, and
 * renders it as plain text, HTML or XAML. The formatters only read the stored fields. Each writes
 * an optional namespace, then Class.Name, then the file name and a positive line number in
 * parentheses when a source file is known. The markup forms bold the Class.Name part and grey out
 * frames marked as outside the project.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using RENVATRA.Xml;

namespace System.Diagnostics
{
	/// <summary>
	/// Describes a single method of a stack trace and formats it as text, HTML or XAML.
	/// </summary>
	public class TracedMethod
	{
		private StackFrame frame;
		private string methodName;
		private string methodClass;
		private string methodNamespace;
		private string methodModuleName;
		private string methodModulePath;
		private string filePath;
		private int lineNumber;

		public TracedMethod(StackFrame frame)
		{
			this.frame = frame;

			MethodBase method = frame.GetMethod();

			methodName = method.Name;
			// The class name comes from the reflected type, while namespace and module below come
			// from the declaring type.
			methodClass = method.ReflectedType.Name;
			methodNamespace = method.DeclaringType.Namespace;
			methodModuleName = method.DeclaringType.Module.Name;
			methodModulePath = Path.GetDirectoryName(method.DeclaringType.Module.FullyQualifiedName);
			// File and line are null and zero when the frame carries no source information;
			// IsSourceAvailable and the line-number checks below depend on that.
			filePath = frame.GetFileName();
			lineNumber = frame.GetFileLineNumber();
		}

		public string Name
		{
			get { return methodName; }
		}

		public string Class
		{
			get { return methodClass; }
		}

		public string Namespace
		{
			get { return methodNamespace; }
		}

		public string ModuleName
		{
			get { return methodModuleName; }
		}

		public string ModulePath
		{
			get { return methodModulePath; }
		}

		public bool IsSourceAvailable
		{
			get { return !string.IsNullOrEmpty(filePath); }
		}

		public override string ToString()
		{
			// Full form, for example "MyApp.Data.Store.Load (Store.cs, 42)" when the source is
			// known.
			return ToString(true, true);
		}

		public string ToString(bool showNamespace, bool showLineNumbers)
		{
			StringBuilder builder = new StringBuilder();

			if (showNamespace)
			{
				builder.Append(Namespace);
				builder.Append(".");
			}

			builder.Append(Class);
			builder.Append(".");
			builder.Append(Name);

			if (showLineNumbers && IsSourceAvailable)
			{
				builder.Append(" (");
				builder.Append(Path.GetFileName(filePath));

				// This gives the same number already stored in lineNumber; zero means the file is
				// known but the line is not, which yields "(Store.cs)".
				int frameLineNumber = frame.GetFileLineNumber();

				if (frameLineNumber > 0)
				{
					builder.Append(", ");
					builder.Append(lineNumber);
				}

				builder.Append(")");
			}

			return builder.ToString();
		}

		public string ToHtml(bool showNamespace, bool showLineNumbers, bool isInThisProject)
		{
			StringBuilder builder = new StringBuilder();

			// Frames outside the project get a grey span, closed at the end, so callers can tell
			// their own code apart from other frames.
			if (!isInThisProject)
				builder.Append("<span style=\"color:#AAAAAA\">");

			if (showNamespace)
			{
				// Namespace, class and method names pass through HtmlParser.PlainTextToHtml before
				// going into the markup.
				builder.Append(HtmlParser.PlainTextToHtml(Namespace));
				builder.Append(".");
			}

			builder.Append("<span style=\"font-weight:bold\">");
			builder.Append(HtmlParser.PlainTextToHtml(Class));
			builder.Append(".");
			builder.Append(HtmlParser.PlainTextToHtml(Name));
			builder.Append("</span>");

			if (showLineNumbers && IsSourceAvailable)
			{
				builder.Append("<span style=\"color:#0000AA\">");
				builder.Append(" (");
				builder.Append(Path.GetFileName(filePath));

				if (lineNumber > 0)
				{
					builder.Append(", ");
					builder.Append(lineNumber);
				}

				builder.Append(")");
				builder.Append("</span>");
			}

			if (!isInThisProject)
				builder.Append("</span>");

			return builder.ToString();
		}

		public string ToXaml(bool showNamespace, bool showLineNumbers, bool isInThisProject)
		{
			StringBuilder builder = new StringBuilder();

			if (!isInThisProject)
				builder.Append("<Span Foreground=\"#AAAAAA\">");

			if (showNamespace)
			{
				// This is the counterpart of the ConvertEscapeCodesToUnicode call that the XAML
				// deserializer makes on text.
				builder.Append(XamlParser.ConvertUnicodeToEscapeCodes(Namespace));
				builder.Append(".");
			}

			builder.Append("<Span FontWeight=\"Bold\">");
			builder.Append(XamlParser.ConvertUnicodeToEscapeCodes(Class));
			builder.Append(".");
			builder.Append(XamlParser.ConvertUnicodeToEscapeCodes(Name));
			builder.Append("</Span>");

			if (showLineNumbers && IsSourceAvailable)
			{
				builder.Append("<Span Foreground=\"#0000AA\">");
				builder.Append(" (");
				builder.Append(Path.GetFileName(filePath));

				if (lineNumber > 0)
				{
					builder.Append(", ");
					builder.Append(lineNumber);
				}

				builder.Append(")");
				builder.Append("</Span>");
			}

			if (!isInThisProject)
				builder.Append("</Span>");

			return builder.ToString();
		}
	}
}
