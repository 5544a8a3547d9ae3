/*
 * Checks Utils directly, then builds nodes through Host.CreateNode: Value-category nodes hear the
 * file named by WAVEIN_FILE and are polled until a pitch appears, and the VAudio node takes
 * WaveFileSignal slices.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.Wave;
using PitchTracker;
using VVVV.Audio;
using VVVV.PluginInterfaces.V1;
using Xunit;

public class NodeTests
{
    [Fact]
    public void UtilsNameNotesAndOctavesAndTellDetection()
    {
        Assert.Equal(new[] { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B", "C" },
                     Enumerable.Range(60, 13).Select(Utils.note));
        Assert.Equal("UNKNOWN", Utils.note(-1));
        // (0 - 12) / 12 = -1, and 71 gives 59 / 12, truncated to 4.
        Assert.Equal(new[] { -1, 0, 4, 4 }, new[] { 0, 12, 60, 71 }.Select(Utils.octave));
        Assert.True(Utils.detected(440));
        Assert.False(Utils.detected(0));
    }

    [Theory]
    [InlineData("PitchTracker")]
    [InlineData("VVVV-Pitch")]
    public void MicrophoneNodeHearsTheWaveInFile(string plugin)
    {
        // The tone is stereo; the node is evaluated with two slices, and both are expected to read
        // A4.
        Environment.SetEnvironmentVariable("WAVEIN_FILE", Tone(440, 2));
        var node = Host.CreateNode(plugin, "Value");
        // Before the first Evaluate the pitch spread is empty, so FirstOrDefault gives 0 and the
        // loop runs; it gives up after 50 tries, about five seconds.
        for (int wait = 0; wait < 50 && Slices<double>(node, "pitch").FirstOrDefault() == 0; wait++)
        {
            Thread.Sleep(100);
            node.Evaluate(2);
        }
        Assert.Equal(new[] { 69, 69 }, Slices<int>(node, "midi-note"));
        Assert.Equal(new[] { "A", "A" }, Slices<string>(node, "note"));
        Assert.Equal(new[] { 4, 4 }, Slices<int>(node, "octave"));
    }

    [Fact]
    public void DeletedMicrophoneNodeStopsRecording()
    {
        Environment.SetEnvironmentVariable("WAVEIN_FILE", Tone(440));
        var node = Host.CreateNode("PitchTracker", "Value");
        ((IDisposable)node).Dispose();
        // Gives the recorder five 100 ms buffer periods, in which it would deliver audio if
        // Dispose had not stopped it.
        Thread.Sleep(500);
        node.Evaluate(1);
        Assert.Equal(0, Host.Pin<double>(node, "pitch")[0]);
    }

    [Fact]
    public void VAudioNodeTracksEachSlice()
    {
        var node = Host.CreateNode("PitchTracker", "VAudio");
        var input = Host.Pin<AudioSignal>(node, "Input");
        // Slice 3 stays null, so it gets no sink, and Tone(0) on slice 2 is silence.
        input.SliceCount = 4;
        input[0] = new WaveFileSignal(Tone(440));
        input[1] = new WaveFileSignal(Tone(261.63));
        input[2] = new WaveFileSignal(Tone(0));
        for (int frame = 0; frame < 3; frame++) node.Evaluate(4);
        // 261.63 Hz is middle C, MIDI 60: name C, octave (60 - 12) / 12 = 4.
        Assert.Equal(new[] { "A", "C" }, Slices<string>(node, "note").Take(2));
        Assert.Equal(new[] { 4, 4 }, Slices<int>(node, "octave").Take(2));
        Assert.Equal(new[] { true, true, false, false }, Slices<bool>(node, "detected"));
    }

    // one second of a sine tone, 16-bit at 44.1 kHz, on each channel; 0 Hz is silence
    private static string Tone(double hz, int channels = 1)
    {
        var path = Path.GetTempFileName();
        using (var writer = new WaveFileWriter(path, new WaveFormat(44100, 16, channels)))
        {
            // i / channels is the frame index, so every channel of a frame gets the same sample,
            // at half of full scale.
            var samples = Enumerable.Range(0, 44100 * channels).Select(i => (float)(Math.Sin(2 * Math.PI * hz * (i / channels) / 44100) / 2)).ToArray();
            writer.WriteSamples(samples, 0, samples.Length);
        }
        return path;
    }

    private static T[] Slices<T>(IPluginEvaluate node, string name)
    {
        var pin = Host.Pin<T>(node, name);
        return Enumerable.Range(0, pin.SliceCount).Select(i => pin[i]).ToArray();
    }
}
