/*
 * Wraps StackTrace to describe the calling method or the rest of the call stack, skipping its own
 * frames.
 */
using System.Diagnostics;
using System.Windows.Markup;

namespace System.Diagnostics
{
	public static class CallStack
	{
		public static TracedMethodCollection Methods { get { return GetMethods(1); } }

		public static TracedMethod GetCallingMethod()
		{
			return GetCallingMethod(1);
		}
		public static TracedMethod GetCallingMethod(int skipFrames)
		{
			// Adds this method's own frame, so with 1 passed from GetCallingMethod(), frames[0] is
			// the method that called GetCallingMethod().
			skipFrames++;

			StackTrace trace = new StackTrace(skipFrames);
			StackFrame[] frames = trace.GetFrames();

			return new TracedMethod(frames[0]);
		}

		public static TracedMethodCollection GetMethods(int skipFrames)
		{
			skipFrames++;

			StackTrace trace = new StackTrace(skipFrames, true);
			return new TracedMethodCollection(trace);
		}
	}
}
