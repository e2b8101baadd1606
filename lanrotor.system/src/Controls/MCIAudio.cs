using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Interop;
using RENVATRA.Controls;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Plays a MIDI sequence through the Windows Media Control Interface (winmm). The data is
	/// written to a temporary .mid file, which the MCI sequencer device opens under its own alias.
	/// PlayStopped is raised when a sequence plays to its end, not when it is stopped or paused.
	/// </summary>
	public class MCIAudio
	{
		private const int MM_MCINOTIFY = 0x03B9;
		private const int MCI_NOTIFY_SUCCESSFUL = 0x0001;

		[DllImport("winmm.dll", CharSet = CharSet.Auto)]
		private static extern int mciSendString(string command, StringBuilder returnString, int returnLength, IntPtr callback);

		private readonly string alias = "lanrotor_midi_" + Guid.NewGuid().ToString("N");
		private byte[] data;
		private string fileName;
		private bool isOpen;
		private bool isPlaying;
		private HwndSource notifyWindow;

		public event StopPlayHandler PlayStopped;

		/// <summary>
		/// Reading gives a new stream over the loaded data, or null when none is loaded. Setting
		/// closes the device and opens the new data; null or data the sequencer refuses leaves
		/// IsOpen false.
		/// </summary>
		public Stream Midi
		{
			get { return data == null ? null : new MemoryStream(data, false); }
			set
			{
				Close();
				if (value == null)
					return;
				data = value.ReadAllBytes();
				if (data.Length == 0)
					return;
				fileName = Path.Combine(Path.GetTempPath(), alias + ".mid");
				File.WriteAllBytes(fileName, data);
				isOpen = mciSendString("open \"" + fileName + "\" type sequencer alias " + alias, null, 0, IntPtr.Zero) == 0;
			}
		}

		public bool IsOpen
		{
			get { return isOpen; }
		}

		public bool IsPlaying
		{
			get { return isPlaying; }
		}

		/// <summary>
		/// Plays from the current position, so a paused sequence resumes where it was paused.
		/// </summary>
		public void Play()
		{
			if (!isOpen || isPlaying)
				return;
			isPlaying = mciSendString("play " + alias + " notify", null, 0, NotifyHandle) == 0;
		}

		public void Pause()
		{
			if (!isPlaying)
				return;
			mciSendString("pause " + alias, null, 0, IntPtr.Zero);
			isPlaying = false;
		}

		/// <summary>
		/// Stops and rewinds, so the next Play starts from the beginning.
		/// </summary>
		public void Stop()
		{
			if (!isOpen)
				return;
			mciSendString("stop " + alias, null, 0, IntPtr.Zero);
			mciSendString("seek " + alias + " to start", null, 0, IntPtr.Zero);
			isPlaying = false;
		}

		private void Close()
		{
			if (isOpen)
			{
				Stop();
				mciSendString("close " + alias, null, 0, IntPtr.Zero);
				isOpen = false;
			}
			if (fileName != null)
			{
				try { File.Delete(fileName); }
				catch (IOException) { }
				fileName = null;
			}
			data = null;
		}

		/// <summary>
		/// A message-only window that receives the device's MM_MCINOTIFY when playback ends.
		/// </summary>
		private IntPtr NotifyHandle
		{
			get
			{
				if (notifyWindow == null)
				{
					var parameters = new HwndSourceParameters("MCIAudio") { ParentWindow = new IntPtr(-3), WindowStyle = 0 };
					notifyWindow = new HwndSource(parameters);
					notifyWindow.AddHook(WndProc);
				}
				return notifyWindow.Handle;
			}
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == MM_MCINOTIFY)
			{
				handled = true;
				if (wParam.ToInt32() == MCI_NOTIFY_SUCCESSFUL && isPlaying)
				{
					isPlaying = false;
					mciSendString("seek " + alias + " to start", null, 0, IntPtr.Zero);
					if (PlayStopped != null)
						PlayStopped();
				}
			}
			return IntPtr.Zero;
		}
	}
}
