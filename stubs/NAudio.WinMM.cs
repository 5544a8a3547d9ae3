// Stand-in for NAudio's wave-in device (NAudio.WinMM, on winmm.dll): the microphone hears the
// 16-bit PCM WAV file that the setting WAVEIN_FILE names, in buffers of 100 ms, as it plays.
using System;
using System.IO;
using System.Threading;

namespace NAudio.Wave
{
    /// <summary>
    /// GetCapabilities and StartRecording both open the file through WaveIn.Open; each recording
    /// gets its own reader, which its thread disposes when it stops.
    /// </summary>
    public class WaveInCapabilities
    {
        public int Channels { get; set; }
    }

    public static class WaveIn
    {
        /// <summary>
        /// devNumber is ignored here, unlike NAudio, which asks that device.
        /// </summary>
        public static WaveInCapabilities GetCapabilities(int devNumber)
        {
            using (var reader = Open())
            {
                return new WaveInCapabilities { Channels = reader.WaveFormat.Channels };
            }
        }

        internal static WaveFileReader Open()
        {
            var path = Environment.GetEnvironmentVariable("WAVEIN_FILE");
            if (!File.Exists(path)) throw new InvalidOperationException("No microphone: WAVEIN_FILE names no file");
            return new WaveFileReader(path);
        }
    }

    public class WaveInEvent : IDisposable
    {
        private volatile bool recording;
        public int DeviceNumber { get; set; }
        public WaveFormat WaveFormat { get; set; }
        public event EventHandler<WaveInEventArgs> DataAvailable;

        public void StartRecording()
        {
            var reader = WaveIn.Open();
            recording = true;
            var buffer = new byte[WaveFormat.AverageBytesPerSecond / 10];
            new Thread(() =>
            {
                int bytes;
                while ((bytes = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Thread.Sleep(100);
                    if (!recording) break;
                    DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, bytes));
                }
                reader.Dispose();
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            recording = false;
        }
    }
}
