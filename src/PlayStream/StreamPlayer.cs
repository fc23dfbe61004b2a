/*
 * Plays an MP3 from an HTTP URL while it is still downloading. DoStreamPlay starts a background
 * thread that decodes frames with NLayer into a BufferedWaveProvider, which feeds a WaveOutEvent.
 * The play, pause and stop calls change the device and PlaybackState under one lock. Each started
 * stream gets a fresh token object, and stopping clears the token, so a thread whose token no
 * longer matches leaves its loops and creates no device. Web and IO failures on the thread stop
 * playback only when that thread's stream is still the current one.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using NAudio.Wave;
using NLayer;

namespace FeedDownloader.PlayStream {
    public class StreamPlayer : IDisposable {
        private object sync = new object();
        /// <summary>
        /// Identifies the current stream thread by reference; it is null while stopped.
        /// </summary>
        private object streamToken;
        private IWavePlayer waveOut;

        public string UrlText { get; set; }

        public CookieContainer Cookies { get; set; }

        public PlaybackState PlaybackState { get; private set; }

        public void DoStreamPlay() {
            lock (this.sync) {
                if (this.PlaybackState == PlaybackState.Paused) {
                    if (this.waveOut != null) {
                        this.waveOut.Play();
                    }
                    this.PlaybackState = PlaybackState.Playing;
                }
                else if (this.PlaybackState == PlaybackState.Stopped && !string.IsNullOrEmpty(this.UrlText)) {
                    // Drops any device left over from a stream that ended by itself. The lock is
                    // re-entrant, so this nested call is allowed.
                    this.DoStreamStop();
                    // This is set before the device exists, so the thread starts the device at
                    // once. A pause that arrives first only changes the state, and the device is
                    // then created without playing.
                    this.PlaybackState = PlaybackState.Playing;
                    this.streamToken = new object();
                    var streamThread = new Thread(this.StreamMp3);
                    streamThread.IsBackground = true;
                    streamThread.Start(this.streamToken);
                }
            }
        }

        public void DoStreamPause() {
            lock (this.sync) {
                if (this.PlaybackState == PlaybackState.Playing) {
                    if (this.waveOut != null) {
                        this.waveOut.Pause();
                    }
                    this.PlaybackState = PlaybackState.Paused;
                }
            }
        }

        public void DoStreamStop() {
            lock (this.sync) {
                IWavePlayer device = this.waveOut;
                this.streamToken = null;
                this.waveOut = null;
                this.PlaybackState = PlaybackState.Stopped;
                if (device != null) {
                    device.Stop();
                    device.Dispose();
                }
            }
        }

        public void Dispose() {
            this.DoStreamStop();
        }

        private void StreamMp3(object token) {
            try {
                var request = (HttpWebRequest)WebRequest.Create(this.UrlText);
                request.CookieContainer = this.Cookies;
                using (WebResponse response = request.GetResponse())
                using (var mp3 = new MpegFile(new PositionStream(response.GetResponseStream()))) {
                    var provider = new BufferedWaveProvider(WaveFormat.CreateIeeeFloatWaveFormat(mp3.SampleRate, mp3.Channels));
                    lock (this.sync) {
                        // Stop, or a newer Play, ran while the request was connecting, so this
                        // response is abandoned.
                        if (token != this.streamToken) {
                            return;
                        }
                        this.waveOut = new WaveOutEvent();
                        this.waveOut.PlaybackStopped += this.WaveOutPlaybackStopped;
                        this.waveOut.Init(provider);
                        if (this.PlaybackState == PlaybackState.Playing) {
                            this.waveOut.Play();
                        }
                    }

                    // Decoded chunks are a quarter of the provider's capacity, so an empty buffer
                    // holds four of them.
                    var buffer = new byte[provider.BufferLength / 4];
                    int count;
                    while (token == this.streamToken && (count = mp3.ReadSamples(buffer, 0, buffer.Length)) > 0) {
                        // Waits in 100 ms steps until the free space can take the whole chunk. A
                        // stop ends the wait through the token check.
                        while (token == this.streamToken && provider.BufferLength - provider.BufferedBytes < count) {
                            Thread.Sleep(100);
                        }
                        provider.AddSamples(buffer, 0, count);
                    }

                    // the device stops by itself once the buffer has drained
                    provider.ReadFully = false;
                }
            } catch (WebException) {
                // A refused or broken request lands here as well as a failure during reading.
                this.StreamFailed(token);
            } catch (IOException) {
                this.StreamFailed(token);
            }
        }

        private void StreamFailed(object token) {
            lock (this.sync) {
                if (token == this.streamToken) {
                    this.DoStreamStop();
                }
            }
        }

        private void WaveOutPlaybackStopped(object sender, StoppedEventArgs e) {
            // A device from an earlier stream can still report stopping; only the current device
            // resets the state.
            if (sender == this.waveOut) {
                this.PlaybackState = PlaybackState.Stopped;
            }
        }

        // NLayer reads the position of its stream, which an HTTP response stream does not keep.
        private class PositionStream : Stream {
            /// <summary>
            /// Counts the bytes read so far, which is all that Position reports.
            /// </summary>
            private Stream source;
            private long position;

            public PositionStream(Stream source) {
                this.source = source;
            }

            public override bool CanRead { get { return true; } }

            public override bool CanSeek { get { return false; } }

            public override bool CanWrite { get { return false; } }

            public override long Length { get { throw new NotSupportedException(); } }

            public override long Position {
                get { return this.position; }
                set { throw new NotSupportedException(); }
            }

            public override int Read(byte[] buffer, int offset, int count) {
                int read = this.source.Read(buffer, offset, count);
                this.position += read;
                return read;
            }

            public override void Flush() {
            }

            public override long Seek(long offset, SeekOrigin origin) {
                throw new NotSupportedException();
            }

            public override void SetLength(long value) {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count) {
                throw new NotSupportedException();
            }
        }
    }
}
