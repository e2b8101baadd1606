using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

namespace RENVATRA
{
	public static class WPF
	{
		/// <summary>
		/// Returns only after the Background-priority callback below has run, so everything queued
		/// at a higher priority is processed first; lower-priority work may still be pending.
		/// </summary>
		public static void DoEvents()
		{
			// Create new nested message loop
			DispatcherFrame nestedFrame = new DispatcherFrame();

			// Dispatch a callback to the current message queue, when getting called,
			// this callback will end the nested message loop.
			// note that the priority of this callback should be lower than the priority
			// of the message you want to process.
			DispatcherOperation exitOperation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(object arg)
				{
					DispatcherFrame frame = arg as DispatcherFrame;
					// Setting Continue to false makes PushFrame return.
					frame.Continue = false;
				}, nestedFrame);

			// pump the nested message loop, the nested message loop will
			// immediately process the messages left inside the message queue.
			Dispatcher.PushFrame(nestedFrame);
		}
	}
}
