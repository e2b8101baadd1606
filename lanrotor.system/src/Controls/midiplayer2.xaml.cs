/*
 * Wraps an MCIAudio player in a play/stop toggle control that stays collapsed until usable MIDI
 * data is loaded. Setting Midi resets the toggle, hands the bytes to the player as a stream, and
 * shows the control only if the player reports it is open. Checking the toggle plays, unchecking
 * it stops, and the player's stop event unchecks the toggle again.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;

namespace LANROTOR.Controls
{
    public partial class MidiPlayer2 : UserControl
    {
        MCIAudio audio;

	    public MidiPlayer2()
        {
            InitializeComponent();

            Visibility = Visibility.Collapsed;
            audio = new MCIAudio();
            audio.PlayStopped += new StopPlayHandler(audio_PlayStopped);
        }

        public byte[] Midi
        {
            get
            {
                Stream midi = audio.Midi;
                byte[] bytes = midi.ReadAllBytes();
                midi.Close();
                midi.Dispose();
                return bytes;
            }
            set
            {
                // If the toggle was checked, unchecking it runs btnPlay_Unchecked, so playback
                // stops before the new stream replaces the old one.
                btnPlay.IsChecked = false;
                // A null value becomes an empty stream, so the player always receives a stream
                // rather than null.
                MemoryStream midi = value == null ? new MemoryStream() : new MemoryStream(value);
                audio.Midi = midi;
                Visibility = audio.IsOpen ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void btnPlay_Checked(object sender, RoutedEventArgs e)
        {
            audio.Play();
        }

        private void btnPlay_Unchecked(object sender, RoutedEventArgs e)
        {
            audio.Stop();
        }

        void audio_PlayStopped()
        {
            // Unchecking runs btnPlay_Unchecked, so Stop is also called after playback has already
            // ended on its own.
            btnPlay.IsChecked = false;
        }
    }
}
