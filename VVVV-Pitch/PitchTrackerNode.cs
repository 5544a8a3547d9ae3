/*
 * Captures live audio from input device 0 at 44100 Hz, runs it through a PitchTracker and shows
 * the most recent detected pitch on vvvv output pins. The static constructor connects the device's
 * DataAvailable event to the tracker and the tracker's PitchDetected event to the shared
 * latest_pitch field. Evaluate then copies that field into every slice and derives the octave and
 * note name from its MIDI note.
 */
using Pitch;

using NAudio;
using NAudio.CoreAudioApi;
using NAudio.Wave;

using System;
using System.Linq;

using VVVV.PluginInterfaces.V1;
using VVVV.PluginInterfaces.V2;

namespace VVVV.Nodes
{
	#region PluginInfo
	[PluginInfo(Name = "PitchTracker",
	            Category = "Value",
	            Help = "",
	            Tags = "")]
	#endregion PluginInfo
	public class PitchTrackerNode : IPluginEvaluate
	{
		#region fields & pins
		private const int device_number = 0;
		private const int sampleRate = 44100;

		[Output("pitch")]
		ISpread<double> FOutput_Pitch;

		[Output("midi-note")]
		ISpread<int> FOutput_Note;

		[Output("midi-cents")]
		ISpread<int> FOutput_Cents;

		[Output("octave")]
		ISpread<int> FOutput_Octave;

		[Output("note")]
        ISpread<string> FOutput_PNote;
		#endregion fields & pins

        /// <summary>
        /// All node instances share this field. The audio callback writes it and Evaluate reads it,
        /// and it stays a default record until the first detection.
        /// </summary>
        private static PitchTracker.PitchRecord latest_pitch = new PitchTracker.PitchRecord();
        
		static PitchTrackerNode() {
            var t = new PitchTracker();
            t.RecordPitchRecords = false;
            t.SampleRate = sampleRate;
            t.PitchDetected += delegate(PitchTracker sender, PitchTracker.PitchRecord args) {
                latest_pitch = args;
            };

			var mMicrophone = new WaveInEvent();
			mMicrophone.DeviceNumber = device_number;
			// NAudio's two-argument WaveFormat is 16-bit PCM, which is why the samples are read
			// with ToInt16 below.
			mMicrophone.WaveFormat = new WaveFormat(sampleRate, NAudio.Wave.WaveIn.GetCapabilities(device_number).Channels);
			mMicrophone.DataAvailable += delegate(object sender, WaveInEventArgs args) {
				// Stepping by BlockAlign keeps only the first channel's sample from each frame.
				// For stereo, BlockAlign is 4, so 4000 bytes give 1000 samples read at offsets 0,
				// 4, 8 and so on. The samples are cast to float without scaling.
				var frames =
					Enumerable.Range(0, args.BytesRecorded / mMicrophone.WaveFormat.BlockAlign).Select(
						i => i * mMicrophone.WaveFormat.BlockAlign).Select(i => BitConverter.ToInt16(args.Buffer, i)).Select(
							sample => Convert.ToSingle(sample)).ToArray();
				t.ProcessBuffer(frames, 0);
            };

			mMicrophone.StartRecording();
		}

		//called when data for any output pin is requested
		public void Evaluate(int SpreadMax)
		{
			FOutput_Cents.SliceCount = SpreadMax;
			FOutput_Note.SliceCount = SpreadMax;
			FOutput_Pitch.SliceCount = SpreadMax;
			FOutput_Octave.SliceCount = SpreadMax;
            FOutput_PNote.SliceCount = SpreadMax;

            // Every slice gets the same values because there is only one tracker.
            Enumerable.Range(0, SpreadMax).ToList().ForEach(i => {
                FOutput_Pitch[i] = latest_pitch.Pitch;
                FOutput_Note[i] = latest_pitch.MidiNote;
                FOutput_Cents[i] = latest_pitch.MidiCents;
                FOutput_Octave[i] = octave(FOutput_Note[i]);
                FOutput_PNote[i] = note(FOutput_Note[i]);
            });
		}

        public static int octave(int midi_note) {
            // Uses integer division: note 60 gives 48/12 = 4. Note 0 gives -1, and 5 gives 0
            // because C# truncates -7/12 toward zero.
            return (midi_note - 12) / 12;
        }
 
        public static string note(int midi_note) {
            // Equals midi_note % 12, so 61 gives 61 - 60 = 1, which is "C#". A negative input
            // gives a negative remainder and falls through to "UNKNOWN".
            int note = midi_note - (midi_note / 12)*12;
            switch (note)
            {
                case 0:
                    return "C";
                case 1:
                    return "C#";
                case 2:
                    return "D";
                case 3:
                    return "D#";
                case 4:
                    return "E";
                case 5:
                    return "F";
                case 6:
                    return "F#";
                case 7:
                    return "G";
                case 8:
                    return "G#";
                case 9:
                    return "A";
                case 10:
                    return "A#";
                case 11:
                    return "B";
                default: return "UNKNOWN";
            }
        }

	}
}
