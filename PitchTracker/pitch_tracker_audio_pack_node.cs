/*
 * Reads audio from a connected signal, runs each filled block through a pitch tracker and
 * publishes the latest pitch record to per-slice output pins. GetInstance creates one Signal per
 * input slice, and SetParameters reassigns that slice's input. SetOutputs reads the stored record
 * and writes pitch, MIDI note, cents, octave, note and detection flag for that slice.
 */
#region usings
using System.Linq;

using VVVV.PluginInterfaces.V2;
using VVVV.PluginInterfaces.V1;
using VVVV.Nodes;
using VVVV.Audio;

using Pitch;
using PitchTracker;
#endregion usings

namespace VVVV.Nodes
{
    public partial class PitchTrackerAudioPackNode:
        GenericAudioSinkNodeWithOutputs<pitch_tracker_audio_pack_node.Signal,Pitch.PitchTracker.PitchRecord>
    {
        /// <summary>
        /// Resizes all six pins to the same count so that every index passed to SetOutputs is valid
        /// on each pin.
        /// </summary>
        protected override void SetOutputSliceCount(int sliceCount)
        {
            FOutput_Pitch.SliceCount = sliceCount;
            FOutput_Note.SliceCount = sliceCount;
            FOutput_Cents.SliceCount = sliceCount;
            FOutput_Octave.SliceCount = sliceCount;
            FOutput_PNote.SliceCount = sliceCount;
            FOutput_Detected.SliceCount = sliceCount;
           
        }
        protected override void SetOutputs(int i, 
                                           pitch_tracker_audio_pack_node.Signal instance)
        {
            if (instance != null){
                
                Pitch.PitchTracker.PitchRecord latest_pitch = null;
                instance.GetLatestValue(ref latest_pitch);
                // When no record is stored yet, this slice's outputs are left unchanged.
                if(latest_pitch != null){
                    FOutput_Pitch[i] = latest_pitch.Pitch; 
                    FOutput_Note[i]   = latest_pitch.MidiNote;
                    FOutput_Cents[i]  = latest_pitch.MidiCents;
                    FOutput_Octave[i]  = PitchTracker.Utils.octave(latest_pitch.MidiNote);
                    FOutput_PNote[i]  = PitchTracker.Utils.note(latest_pitch.MidiNote);
                    FOutput_Detected[i] =
                    PitchTracker.Utils.detected(latest_pitch.Pitch);
                    
                }
            }
        }
        protected override pitch_tracker_audio_pack_node.Signal GetInstance(int i)
        {
            
            return new pitch_tracker_audio_pack_node.Signal(FInputs[i]);
        }
        protected override void SetParameters(int i,pitch_tracker_audio_pack_node.Signal instance)
        {
            instance.Input = FInputs[i];
        }
    }
}
namespace pitch_tracker_audio_pack_node
{      
    public partial class Signal :
        VVVV.Audio.SinkSignal<Pitch.PitchTracker.PitchRecord> {
        public Signal(VVVV.Audio.AudioSignal input){
            // The sample rate is read from the input once, at construction.
            pitch_tracker =  new Pitch.PitchTracker(){ 
                SampleRate = input.WaveFormat.SampleRate,
                RecordPitchRecords = false
            };
            
            FSource = input;
        }

        protected override void FillBuffer(float[] buffer, int offset, int count)
        {
            if(this.FInput != null)
            {
                FSource.Read(buffer, offset, count);
                // Copies only the requested region because ProcessBuffer is called with start 0;
                // for example, offset 64 and count 256 yield a 256-sample array taken from
                // positions 64 to 319.
                var slice = buffer.Skip(offset).Take(count).ToArray();
                pitch_tracker.ProcessBuffer(slice, 0);
                SetLatestValue(pitch_tracker.CurrentPitchRecord);
            }
        }
    }

}
