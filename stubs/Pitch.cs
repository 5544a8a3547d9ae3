// Replacement for the Pitch library (Pitch.PitchTracker), written from its callers: the estimate is NWaves' YIN.
using System;
using System.Linq;

namespace Pitch
{
    public class PitchTracker
    {
        private const int WindowLength = 4096; // two periods of the lowest pitch, 50 Hz, and more

        public class PitchRecord
        {
            public float Pitch { get; set; }
            public int MidiNote { get; set; }
            public int MidiCents { get; set; }
        }

        public delegate void PitchDetectedHandler(PitchTracker sender, PitchRecord pitchRecord);

        public event PitchDetectedHandler PitchDetected;

        public double SampleRate { get; set; }
        public bool RecordPitchRecords { get; set; }
        public PitchRecord CurrentPitchRecord { get; private set; }

        private float[] window = new float[0];
        private double loudest;

        public void ProcessBuffer(float[] inBuffer, int sampleCount)
        {
            var samples = inBuffer.Take(sampleCount == 0 ? inBuffer.Length : sampleCount);
            var kept = window.Concat(samples).ToArray();
            window = kept.Skip(kept.Length - WindowLength).ToArray();

            // silence is a level far below the loudest heard, whatever the scale of the samples
            var level = Math.Sqrt(window.Average(x => (double)x * x));
            loudest = Math.Max(loudest, level);
            var pitch = level > loudest / 100
                ? NWaves.Features.Pitch.FromYin(window, (int)SampleRate, 0, -1, 50, 1600)
                : 0;

            var record = new PitchRecord { Pitch = pitch };
            if (pitch > 0)
            {
                var midi = 69 + 12 * Math.Log(pitch / 440.0, 2);
                record.MidiNote = (int)Math.Round(midi);
                record.MidiCents = (int)Math.Round((midi - record.MidiNote) * 100);
            }
            CurrentPitchRecord = record;
            PitchDetected?.Invoke(this, record);
        }
    }
}
