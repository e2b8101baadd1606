/*
 * Lets the user play, pause, stop and replace a MIDI clip held by an MCIAudio player. Midi is read
 * and written as a byte array; loading new bytes stops playback and enables the player panel only
 * if the audio opened. Both the getter and the setter of Midi clear hasChanges, so reading the
 * bytes counts as saving them, and btnChange_Click sets it.
 */
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;
using RENVATRA.Dialogs;
using System.IO;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Interaction logic for MidiEditor.xaml
    /// </summary>
    public partial class MidiEditor : UserControl, ICanHasChanges
    {
        private MCIAudio audio;
        private bool hasChanges;

        public MidiEditor()
        {
            InitializeComponent();
            this.audio = new MCIAudio();
            this.audio.PlayStopped += new StopPlayHandler(audio_PlayStopped);
        }

        public byte[] Midi
        {
            get
            {
                this.hasChanges = false;
                using (Stream s = this.audio.Midi)
                {
                    return s.ReadAllBytes();
                }
            }
            set
            {
                this.audio.Stop();
                // A null array reaches the player as a null stream, not an empty one.
                MemoryStream v = value == null ? null : new MemoryStream(value);
                this.audio.Midi = v;
                this.panelPlayer.IsEnabled = this.audio.IsOpen;
                this.hasChanges = false;
            }
        }

        public bool HasChanges
        {
            get { return this.hasChanges; }
        }

        private void btnPlayPause_Click(object sender, RoutedEventArgs e)
        {
            if (this.audio.IsPlaying)
            {
                this.audio.Pause();
                this.btnPlayPause.Content = "Play";
            }
            else
            {
                this.audio.Play();
                this.btnStop.IsEnabled = true;
                this.btnPlayPause.Content = "Pause";
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            this.Stop();
        }

        /// <summary>
        /// Playback that ends on its own resets the buttons the same way as pressing Stop.
        /// </summary>
        private void audio_PlayStopped()
        {
            this.Stop();
        }

        private void Stop()
        {
            this.audio.Stop();
            this.btnStop.IsEnabled = false;
            this.btnPlayPause.Content = "Play";
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            byte[] v = CommonDialog.AskUserForMidi();
            if (v != null)
            {
                this.Midi = v;
            }
            // The flag is set after the Midi setter because that setter clears it.
            this.hasChanges = true;
        }
    }
}
