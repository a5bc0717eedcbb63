/*
 * Tests the keypad driver against a keypad described in a temporary file named by PADDY_XKEYS. The
 * lines after the first are the key data the driver reads, and the messages it sends are written
 * to the file named by PADDY_MESSAGES. Since both variables are process-wide, parallel runs are
 * switched off so that no test sees another's files. The tests check that Initialize answers 0
 * only with a keypad, that only newly pressed keys are sent and carry the layer in force, that
 * each LED call sets its own bit, and Mult.
 */
using System;
using System.IO;
using System.Linq;
using PaddyDotNet.XKeys;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PaddyDotNet.Tests
{
    public class DriverTests
    {
        /// <summary>
        /// Attaches the stand-in Pro MW-II keypad with these lines after its PID, and points the
        /// messages to "Paddy.exe" at a new file, whose name it answers.
        /// </summary>
        private static string AttachKeypad(params string[] lines)
        {
            string keypad = Path.GetTempFileName();
            File.WriteAllLines(keypad, new[] { "0x2A7" }.Concat(lines));
            Environment.SetEnvironmentVariable("PADDY_XKEYS", keypad);
            string messages = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("PADDY_MESSAGES", messages);
            Lightroom.Show(0, 400);
            return messages;
        }

        [Fact]
        public void InitializeFindsTheKeypadOrAnswers102()
        {
            // With the variable cleared no keypad is attached, so Initialize answers 102.
            Environment.SetEnvironmentVariable("PADDY_XKEYS", null);
            Assert.Equal(102, new Driver().Initialize());

            AttachKeypad();
            Assert.Equal(0, new Driver().Initialize());
        }

        [Fact]
        public void NewlyPressedKeysGoToPaddyWithTheLayerMode()
        {
            // Each line is one key report, and a key held across reports is not sent again. The
            // expected lines show that the numbers sent change once a layer key is down, and that
            // the "error 7" line ends up as a 0x4002 message.
            string messages = AttachKeypad(
                "00 01 00 00 00 00 00 00 00 00",
                "00 03 00 00 00 00 00 00 00 00",
                "00 03 01 00 00 00 00 00 00 00",
                "00 06 03 00 00 00 00 00 00 00",
                "00 04 04 00 00 00 00 00 00 00",
                "error 7");
            Driver driver = new Driver();
            using (StandardOutput output = new StandardOutput())
            {
                Assert.Equal(0, driver.Initialize());
                driver.SetupLayers("10", "19");
                // Waiting for the error message, which comes from the last line, makes sure every
                // report was handled before PrepareForExit.
                Assert.True(StandardOutput.Until(() => File.ReadAllText(messages).Contains("0x4002")));
                driver.PrepareForExit();

                Assert.Equal(new[] { "Paddy.exe 0x4001 1 1", "Paddy.exe 0x4001 2 2", "Paddy.exe 0x4001 4 11", "Paddy.exe 0x4001 3 20", "Paddy.exe 0x4002 7 7" }, File.ReadAllLines(messages));
                // The three LED writes show the layers lighting bit 40, then C0, then 80 in the
                // LED byte, the same bits the LED test assigns to the green and red LEDs.
                Assert.Contains("WriteData 02 BA 00 00 00 00 00 40 00", output.Text);
                Assert.Contains("WriteData 02 BA 00 00 00 00 00 C0 00", output.Text);
                Assert.Contains("WriteData 02 BA 00 00 00 00 00 80 00", output.Text);
            }
        }

        [Fact]
        public void LedsSetTheirOwnBitsInTheModelsByte()
        {
            AttachKeypad();
            Driver driver = new Driver();
            driver.Initialize();
            using (StandardOutput output = new StandardOutput())
            {
                Assert.True(driver.SetRedLed(true));
                Assert.True(driver.SetGreenLed(true));
                Assert.True(driver.SetLeds(false, true));
                Assert.True(driver.SetRedLed(false));
                // Each write is 36 bytes: "02 BA", five zeros, the LED byte, and these 28 zeros.
                string zeros = string.Join("", Enumerable.Repeat(" 00", 28));
                // The trace shows red is 80 and green is 40: red on gives 80, green added gives
                // C0, SetLeds(false, true) leaves only 80, and red off gives 00.
                Assert.Equal(new[] { "80", "C0", "80", "00" }.Select(led => "WriteData 02 BA 00 00 00 00 00 " + led + zeros), output.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        [Fact]
        public void MultAnswersTheProductCountTimes()
        {
            // 2 × 3 × 4 = 24, and a count of 0 gives 0.
            Assert.Equal(24, new Driver().Mult(2, 3, 4));
            Assert.Equal(0, new Driver().Mult(2, 3, 0));
        }
    }
}
