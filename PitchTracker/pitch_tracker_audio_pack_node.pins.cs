/*
 * Declares the VAudio PitchTracker node's output pins, each a spread of slices, and gives the
 * node's Signal class a Pitch.PitchTracker field.
 */
using VVVV.PluginInterfaces.V2;

namespace VVVV.Nodes
{
    [PluginInfo(Name = "PitchTracker",
                Category = "VAudio",
                Help = "",
                Tags = "")]
    public partial class PitchTrackerAudioPackNode
    {
        /// <summary>
        /// The Output names, not the field names, are what Host.Pin looks up and what the printed
        /// frame lines show.
        /// </summary>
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
    }
}
namespace pitch_tracker_audio_pack_node
{
    public partial class Signal
    {
        private Pitch.PitchTracker pitch_tracker;
    }
}
