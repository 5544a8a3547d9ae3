/*
 * Gives a MIDI note's octave and name, and tells whether a pitch counts as detected.
 */
namespace PitchTracker
{
    public static class Utils
    {
        private static readonly string[] names =
            { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        public static int octave(int midi_note)
        {
            return (midi_note - 12) / 12;
        }

        public static string note(int midi_note)
        {
            // The remainder keeps the note's sign: -1 gives -1 and so UNKNOWN, while 61 gives 1,
            // C#.
            int note = midi_note - (midi_note / 12) * 12;
            return note >= 0 ? names[note] : "UNKNOWN";
        }

        public static bool detected(double pitch)
        {
            return pitch > 0;
        }
    }
}
