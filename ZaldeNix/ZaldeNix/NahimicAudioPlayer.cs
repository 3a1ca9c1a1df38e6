/*
 * Plays one wave file at a time through NAudio. Load opens the file and a WASAPI output bound to
 * it, replacing any earlier pair. Play and Stop drive that output and need a prior Load. Each stop
 * rewinds the reader and raises AudioStopped, so the next Play starts from the beginning.
 */
using NAudio.Wave;
using System;

namespace ZaldeNix
{
    /// <summary>
    /// Plays a wave file on the default render endpoint.
    /// </summary>
    public class NahimicAudioPlayer
    {
        private WaveFileReader _reader;
        private WasapiOut _output;

        /// <summary>
        /// Raised when playback ends or is stopped.
        /// </summary>
        public event EventHandler AudioStopped;

        public void Load(string path)
        {
            // Releases the previous output and reader and detaches the handler, so a repeated Load
            // leaves neither the old device open nor the old handler raising AudioStopped.
            Close();
            _reader = new WaveFileReader(path);
            _output = new WasapiOut();
            _output.PlaybackStopped += Output_PlaybackStopped;
            _output.Init(_reader);
        }

        public void Play()
        {
            _output.Play();
        }

        public void Stop()
        {
            _output.Stop();
        }

        private void Output_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            // Rewinding here covers both ways playback ends, running to the end or Stop, so Play
            // always restarts the file.
            _reader.Position = 0;
            if (AudioStopped != null)
            {
                AudioStopped(this, EventArgs.Empty);
            }
        }

        private void Close()
        {
            if (_output != null)
            {
                _output.PlaybackStopped -= Output_PlaybackStopped;
                _output.Dispose();
                _reader.Dispose();
            }
        }
    }
}
