// Stand-in for NAudio.WinMM's WaveOutEvent on non-Windows builds, where there is no winmm sound
// device: only the IWavePlayer that StreamPlayer creates. It pulls its provider in real time on its
// own thread and writes what it plays to a WAV file in the temp folder (OutputPath), so that
// playback can be checked. It stops by itself when the provider returns no more data.
using System;
using System.IO;
using System.Threading;

namespace NAudio.Wave {
    public class WaveOutEvent : IWavePlayer {
        public static readonly string OutputPath = Path.Combine(Path.GetTempPath(), "NAudio.WinMM-stand-in.wav");

        private IWaveProvider provider;
        private Thread playbackThread;
        private volatile PlaybackState playbackState;

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public PlaybackState PlaybackState {
            get { return this.playbackState; }
        }

        public WaveFormat OutputWaveFormat {
            get { return this.provider.WaveFormat; }
        }

        public float Volume { get; set; }

        public void Init(IWaveProvider waveProvider) {
            this.provider = waveProvider;
        }

        public void Play() {
            if (this.playbackThread == null) {
                this.playbackThread = new Thread(this.PlaybackThread);
                this.playbackThread.IsBackground = true;
                this.playbackState = PlaybackState.Playing;
                this.playbackThread.Start();
            }
            else if (this.playbackState == PlaybackState.Paused) {
                this.playbackState = PlaybackState.Playing;
            }
        }

        public void Pause() {
            if (this.playbackState == PlaybackState.Playing) {
                this.playbackState = PlaybackState.Paused;
            }
        }

        public void Stop() {
            this.playbackState = PlaybackState.Stopped;
            if (this.playbackThread != null && this.playbackThread != Thread.CurrentThread) {
                this.playbackThread.Join();
            }
        }

        public void Dispose() {
            this.Stop();
        }

        private void PlaybackThread() {
            WaveFormat format = this.provider.WaveFormat;
            var buffer = new byte[format.AverageBytesPerSecond / 20 / format.BlockAlign * format.BlockAlign];
            using (var writer = new WaveFileWriter(OutputPath, format)) {
                while (this.playbackState != PlaybackState.Stopped) {
                    if (this.playbackState == PlaybackState.Playing) {
                        int read = this.provider.Read(buffer, 0, buffer.Length);
                        if (read == 0) {
                            break;
                        }
                        writer.Write(buffer, 0, read);
                        writer.Flush();
                    }
                    Thread.Sleep(50);
                }
            }

            this.playbackState = PlaybackState.Stopped;
            if (this.PlaybackStopped != null) {
                this.PlaybackStopped(this, new StoppedEventArgs());
            }
        }
    }
}
