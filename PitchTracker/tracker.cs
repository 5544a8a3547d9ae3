/*
 * Captures audio from an input device with NAudio, converts each recorded block to floats and
 * feeds it to a pitch tracker whose PitchDetected handler keeps only the most recent pitch record.
 * Evaluate then copies that shared record into every slice of the node's outputs, so each output
 * spread shows the same latest reading. Recording starts in the constructor and runs until
 * Dispose.
 */
using System;
using System.Linq;

using VVVV.PluginInterfaces.V1;
using VVVV.PluginInterfaces.V2;

using NAudio.Wave;

namespace VVVV.Nodes
{
    [PluginInfo(Name = "PitchTracker", 
                Category = "Value",
                Help = "",
                Tags = "")]
    public class PitchTrackerNode : IPluginEvaluate, IDisposable
    {
        [Output("pitch")]
        private ISpread<double> FOutput_Pitch;

        [Output("midi-note")]
        private ISpread<int> FOutput_Note;

        [Output("midi-cents")]
        private ISpread<int> FOutput_Cents;

        [Output("octave")]
        private ISpread<int> FOutput_Octave;

        [Output("note")]
        private ISpread<string> FOutput_PNote;

        [Output("detected")]
        private ISpread<bool> FOutput_Detected;

        /// <summary>
        /// Never assigned, so it keeps its default of zero and the constructor opens device 0.
        /// </summary>
        private int device_number;
        /// <summary>
        /// Starts as an empty record so Evaluate has values to output before any pitch is detected.
        /// </summary>
        private Pitch.PitchTracker.PitchRecord latest_pitch = new Pitch.PitchTracker.PitchRecord();
        /// <summary>
        /// Passed both to the tracker and to the capture format, so both use the same sample rate.
        /// </summary>
        private int sampleRate = 44100;
        private WaveInEvent waveIn;

        public PitchTrackerNode()
        {
            var pitch_tracker = new Pitch.PitchTracker();
            pitch_tracker.RecordPitchRecords = false;
            pitch_tracker.SampleRate = sampleRate;
            // Each detection replaces the stored record, so earlier pitches are discarded.
            pitch_tracker.PitchDetected += (Pitch.PitchTracker sender, Pitch.PitchTracker.PitchRecord args) => {
                latest_pitch = args;
            };

            waveIn = new WaveInEvent();
            waveIn.DeviceNumber = device_number;
            waveIn.WaveFormat = new WaveFormat(sampleRate,
                                               WaveIn.GetCapabilities(device_number).Channels);
            waveIn.DataAvailable += (sender, args) =>
            {
                // For 16-bit stereo, BlockAlign is 4, so 1600 recorded bytes give 400 frames read
                // at offsets 0, 4, 8 and so on.
                var buffer = Enumerable.Range(0, args.BytesRecorded / waveIn.WaveFormat.BlockAlign) // 2 bytes per sample, first channel only
                   .Select(j => j * waveIn.WaveFormat.BlockAlign)
                   .Select(j => BitConverter.ToInt16(args.Buffer, j))
                   .Select(sample => Convert.ToSingle(sample))
                   .ToArray();
                pitch_tracker.ProcessBuffer(buffer, 0);
            };
            waveIn.StartRecording();
        }

        public void Dispose()
        {
            waveIn.Dispose();
        }

        //called when data for any output pin is requested
        public void Evaluate(int SpreadMax)
        {
            // Every output is resized to SpreadMax before the loop writes indices 0 to SpreadMax -
            // 1.
            FOutput_Pitch.SliceCount = SpreadMax;
            FOutput_Note.SliceCount = SpreadMax;
            FOutput_Cents.SliceCount = SpreadMax;
            FOutput_Octave.SliceCount = SpreadMax;
            FOutput_PNote.SliceCount = SpreadMax;
            FOutput_Detected.SliceCount = SpreadMax;
            Enumerable.Range(0, SpreadMax).ToList().ForEach((i) =>
            {
                FOutput_Pitch[i] = latest_pitch.Pitch;
                FOutput_Note[i] = latest_pitch.MidiNote;
                FOutput_Cents[i] = latest_pitch.MidiCents;
                // Octave, note name and detected state are derived from the slice values written
                // just above.
                FOutput_Octave[i] = PitchTracker.Utils.octave(FOutput_Note[i]);
                FOutput_PNote[i] = PitchTracker.Utils.note(FOutput_Note[i]);
                FOutput_Detected[i] = PitchTracker.Utils.detected(FOutput_Pitch[i]);
            });
        }
    }
}
