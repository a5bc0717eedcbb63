/*
 * Key for a MIDI channel and control number that compares by value rather than by reference, so it
 * can be used in PaddyMidi's dictionary lookups.
 */
using Midi;

namespace PaddyDotNet.Midi
{
    internal class MidiControl
    {
        public Control Control { get; set; }
        public Channel Channel { get; set; }

        public override bool Equals(object obj)
        {
            MidiControl other = obj as MidiControl;
            if (other == null)
            {
                return false;
            }

            if (other.Channel == this.Channel && other.Control == this.Control)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Channel goes in the bits above the low byte and the control (at most 127 through
            // AssignSlider) in the low byte, so distinct pairs hash differently. For example,
            // channel value 2 with control 7 gives 512 + 7 = 519.
            return ((int)Channel << 8) + (int)Control;
        }
    }
}
