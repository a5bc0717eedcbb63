/*
 * Tests the MIDI bridge. AssignSlider answers a code for each kind of input. The loop sends one
 * ControlChange per mapped control when it starts and again whenever the slider changes, and only
 * in the develop module. Knob values read from the file named by PADDY_MIDI_KNOBS are written to
 * the slider and echoed to the other controls mapped to it. Output is captured as "ControlChange
 * channel control value" lines. PADDY_MIDI_KNOBS is cleared where no knob input is wanted, because
 * the variable is process-wide and would otherwise keep an earlier test's file.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using PaddyDotNet.Midi;
using PaddyDotNet.WindowManagement;
using Xunit;

namespace PaddyDotNet.Tests
{
    public class PaddyMidiTests
    {
        private static int Count(string text, string line)
        {
            // Anchoring with Multiline and an optional \r counts only whole lines, whether the
            // line ends in LF or CRLF. The line is used as a regex, so "ControlChange .*" counts
            // every message.
            return Regex.Matches(text, "^" + line + "\r?$", RegexOptions.Multiline).Count;
        }

        [Fact]
        public void AssignSliderAnswersItsCodes()
        {
            Lightroom.ShowDevelop(400);
            PaddyMidi midi = new PaddyMidi(new WindowManager());
            // Code 1 is a channel outside 0..15, code 2 a control outside 0..127, and 0 an
            // assignment. Repeating the same mapping answers 0 again, while putting a different
            // slider on a pair that is already taken answers 3 until MidiAssignReset clears the
            // mappings.
            Assert.Equal(1, midi.AssignSlider(-1, 7, LightroomSlider.Contrast));
            Assert.Equal(1, midi.AssignSlider(16, 7, LightroomSlider.Contrast));
            Assert.Equal(2, midi.AssignSlider(0, -1, LightroomSlider.Contrast));
            Assert.Equal(2, midi.AssignSlider(0, 128, LightroomSlider.Contrast));
            Assert.Equal(0, midi.AssignSlider(15, 127, LightroomSlider.Contrast));
            Assert.Equal(0, midi.AssignSlider(15, 127, LightroomSlider.Contrast));
            Assert.Equal(3, midi.AssignSlider(15, 127, LightroomSlider.Exposure));
            midi.MidiAssignReset();
            Assert.Equal(0, midi.AssignSlider(15, 127, LightroomSlider.Exposure));
        }

        [Fact]
        public void LoopSendsEachMappedSliderAtStartAndOnEveryChange()
        {
            Environment.SetEnvironmentVariable("PADDY_MIDI_KNOBS", null);
            // Contrast spans −100..100, so "+ 25" is 62.5 % and 127 × 0.625 = 79.375, which is
            // sent as 79 on both mapped channels.
            Lightroom.ShowDevelop(400, "Edit 201 + 25");
            WindowManager wm = new WindowManager();
            PaddyMidi midi = new PaddyMidi(wm);
            using (StandardOutput output = new StandardOutput())
            {
                midi.Open(0, 0);
                midi.AssignSlider(0, 7, LightroomSlider.Contrast);
                midi.AssignSlider(1, 7, LightroomSlider.Contrast);
                midi.StartLoop(20);
                Assert.True(StandardOutput.Until(() => Count(output.Text, "ControlChange 1 7 79") == 1));
                Assert.Equal(1, Count(output.Text, "ControlChange 0 7 79"));

                // "+ 50" is 75 %, and 127 × 0.75 = 95.25 gives 95.
                wm.SetControlText("Edit", 201, "+ 50");
                Assert.True(StandardOutput.Until(() => Count(output.Text, "ControlChange 1 7 95") == 1));
                // The pause lets channel 0 receive its own 95 and shows it is sent only once.
                Thread.Sleep(200);
                Assert.Equal(1, Count(output.Text, "ControlChange 0 7 95"));

                midi.StopLoop();
                Thread.Sleep(200);
                wm.SetControlText("Edit", 201, "0");
                Thread.Sleep(200);
                midi.Close();
                // Four messages in all, two at start and two for the change, prove the change to
                // "0" after StopLoop sent nothing.
                Assert.Equal(4, Count(output.Text, "ControlChange .*"));
            }
        }

        [Fact]
        public void LoopSendsNothingOutsideDevelop()
        {
            Environment.SetEnvironmentVariable("PADDY_MIDI_KNOBS", null);
            // Marker 341 is the Grid module, so even the start values must not be sent.
            Lightroom.Show(341, 400, "ComboBox 26 P2012", "Edit 201 + 25");
            PaddyMidi midi = new PaddyMidi(new WindowManager());
            using (StandardOutput output = new StandardOutput())
            {
                midi.Open(0, 0);
                midi.AssignSlider(0, 7, LightroomSlider.Contrast);
                midi.StartLoop(20);
                Thread.Sleep(300);
                midi.StopLoop();
                midi.Close();
                Assert.Equal("", output.Text);
            }
        }

        [Fact]
        public void KnobIsEchoedToTheOtherControlsAndWrittenToTheSlider()
        {
            string knobs = Path.GetTempFileName();
            // Each line is "channel control value". The value 100 on Contrast gives 100 / 127 =
            // 78.74 %, and −100 + 200 × 0.7874 = 57.5, which is written as "57". The value 50 on
            // Temperature is written on its piecewise scale as "6117".
            File.WriteAllText(knobs, "0 7 100\n2 20 50\n");
            Environment.SetEnvironmentVariable("PADDY_MIDI_KNOBS", knobs);
            Lightroom.ShowDevelop(400, "Edit 198 5500", "Edit 201 + 25");
            WindowManager wm = new WindowManager();
            PaddyMidi midi = new PaddyMidi(wm);
            using (StandardOutput output = new StandardOutput())
            {
                midi.Open(0, 0);
                midi.AssignSlider(0, 7, LightroomSlider.Contrast);
                midi.AssignSlider(1, 7, LightroomSlider.Contrast);
                midi.AssignSlider(2, 20, LightroomSlider.Temperature);
                midi.StartLoop(20);
                // Temperature comes from the second line, so once it changes both knobs have been
                // handled.
                Assert.True(StandardOutput.Until(() => wm.GetControlText("Edit", 198) == "6117"));
                midi.StopLoop();
                midi.Close();

                Assert.Equal("57", wm.GetControlText("Edit", 201));
                Assert.Equal(1, Count(output.Text, "ControlChange 1 7 100"));
                // The knob's own channel 0 gets no echo and channel 1 does; channel 2 is the only
                // control mapped to Temperature, so nothing is echoed for it.
                Assert.Equal(0, Count(output.Text, "ControlChange 0 7 100"));
                Assert.Equal(0, Count(output.Text, "ControlChange 2 20 50"));
            }
        }

        [Fact]
        public void JpegTemperatureKnobIsWrittenOnTheLinearScale()
        {
            string knobs = Path.GetTempFileName();
            File.WriteAllText(knobs, "0 9 127\n");
            Environment.SetEnvironmentVariable("PADDY_MIDI_KNOBS", knobs);
            // An empty file name makes the file JPEG, where Temperature is linear on −100..100, so
            // 127 is written as "100".
            Lightroom.ShowDevelop(400, "Edit 168 ", "Edit 198 0");
            WindowManager wm = new WindowManager();
            PaddyMidi midi = new PaddyMidi(wm);
            using (StandardOutput output = new StandardOutput())
            {
                midi.Open(0, 0);
                midi.AssignSlider(0, 9, LightroomSlider.Temperature);
                midi.StartLoop(20);
                Assert.True(StandardOutput.Until(() => wm.GetControlText("Edit", 198) != "0"));
                midi.StopLoop();
                midi.Close();
                Assert.Equal("100", wm.GetControlText("Edit", 198));
            }
        }
    }
}
