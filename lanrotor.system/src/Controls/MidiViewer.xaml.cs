/*
 * Plays a MIDI sequence, given as bytes, through an MCIAudio instance, with a play/pause toggle
 * and a stop button. Setting Midi stops any playback, hands the bytes to the audio object as a
 * stream and enables the player panel only when the audio object reports it is open. The audio
 * object's PlayStopped event resets the buttons the same way the stop button does.
 */
namespace LANROTOR.Controls
{
    #region Using Directives
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using RENVATRA.Controls;
    using RENVATRA.Data;
    #endregion

    /// <summary>
    /// Represents a MIDI sequence player control.
    /// </summary>
    public partial class MidiViewer : UserControl
    {
        #region Private Fields
        private MCIAudio audio;
        #endregion

        #region Constructors
        public MidiViewer()
        {
            InitializeComponent();
            // One audio object serves the control for its whole lifetime. The subscription below
            // lets the audio object's own PlayStopped reset the buttons.
            audio = new MCIAudio();
            audio.PlayStopped += audio_PlayStopped;
        }
        #endregion

        #region Public Properties
        public byte[] Midi
        {
            get
            {
                var stream = audio.Midi;
                if (stream == null)
                    return null;
                var bytes = stream.ReadAllBytes();
                stream.Close();
                stream.Dispose();
                return bytes;
            }
            set
            {
                // Playback is stopped before the sequence is replaced. A null value passes a null
                // stream to the audio object.
                audio.Stop();
                var stream = value == null ? null : new MemoryStream(value);
                audio.Midi = stream;
                panelPlayer.IsEnabled = audio.IsOpen;
            }
		}
        #endregion

        #region Event Handlers
        private void btnPlayPause_Click(object sender, RoutedEventArgs e)
        {
            // Pausing leaves the Stop button enabled, so a paused sequence can still be reset to
            // the start state.
            if (audio.IsPlaying)
            {
                audio.Pause();
                btnPlayPause.Content = "Play";
            }
            else
            {
                audio.Play();
                btnStop.IsEnabled = true;
                btnPlayPause.Content = "Pause";
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        private void audio_PlayStopped()
        {
            Stop();
        }
        #endregion
        #region Private Methods
        private void Stop()
        {
            audio.Stop();
            btnStop.IsEnabled = false;
            btnPlayPause.Content = "Play";
        }
        #endregion
    }
}
