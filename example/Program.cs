/*
 * Reports which module the host program shows and, only in the develop module, its process and
 * file type, because those reads throw outside it. It then reads the arguments twice. The first
 * pass takes each argument without a colon as a slider name, optionally with "=value" to write it,
 * and afterwards prints every such slider. The second pass maps MIDI controls and picks the keypad
 * layer keys. The MIDI loop and the keypad driver then run until Enter is pressed; the loop is
 * stopped before MIDI is closed, and the driver is prepared for exit only if it initialized.
 */
using System;
using System.Collections.Generic;
using PaddyDotNet.Midi;
using PaddyDotNet.WindowManagement;
using PaddyDotNet.XKeys;

namespace PaddyDotNet.Example
{
    /// <summary>
    /// Does with the library what the host program does. Each argument is a slider to print
    /// ("Contrast"), a slider to set and print ("Exposure=1.25"), a MIDI control to map
    /// ("midi:channel:control:Slider"), or the keypad's layer 2 and layer 3 keys ("layers:10,11:19").
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            WindowManager windowManager = new WindowManager();
            LightroomModule module = windowManager.GetCurrentModule();
            Console.WriteLine("Module: {0}", module);
            if (module == LightroomModule.Develop)
            {
                Console.WriteLine("Process: {0}, file type: {1}", windowManager.GetCurrentProcess(), windowManager.GetCurrentFileType());
            }

            List<LightroomSlider> sliders = new List<LightroomSlider>();
            foreach (string arg in args)
            {
                // Arguments with a colon are left to the second pass. Enum.Parse throws on a name
                // that is not a slider, which ends the program before MIDI is opened.
                if (!arg.Contains(":"))
                {
                    string[] parts = arg.Split('=');
                    LightroomSlider slider = (LightroomSlider)Enum.Parse(typeof(LightroomSlider), parts[0]);
                    if (parts.Length > 1)
                    {
                        // Writing happens in this first loop so that the read-back loop below
                        // prints each slider after it was set. double.Parse uses the current
                        // culture's decimal separator.
                        Console.WriteLine("Set {0} to {1}: {2}", slider, parts[1], windowManager.SetSliderValue(slider, double.Parse(parts[1])));
                    }
                    sliders.Add(slider);
                }
            }
            foreach (LightroomSlider slider in sliders)
            {
                LightroomSliderValue value = windowManager.GetSliderValue(slider);
                // ControlFound is false when the current process has no such control or when its
                // text is empty.
                if (value.ControlFound)
                {
                    Console.WriteLine("{0}: {1} ({2:0.##} %, byte {3})", slider, value.LiteralValue, value.Percent, value.Byte);
                }
                else
                {
                    Console.WriteLine("{0}: no control found", slider);
                }
            }

            PaddyMidi midi = new PaddyMidi(windowManager);
            midi.Open(0, 0);
            // Three empty entries keep layers[1] and layers[2] valid when no "layers" argument is
            // given. For example, "layers:10,11:19" splits into {"layers", "10,11", "19"}, giving
            // layer 2 "10,11" and layer 3 "19".
            string[] layers = { "", "", "" };
            foreach (string arg in args)
            {
                string[] parts = arg.Split(':');
                if (parts[0] == "midi")
                {
                    Console.WriteLine("MIDI channel {0} control {1} to {2}: {3}", parts[1], parts[2], parts[3], midi.AssignSlider(int.Parse(parts[1]), int.Parse(parts[2]), (LightroomSlider)Enum.Parse(typeof(LightroomSlider), parts[3])));
                }
                else if (parts[0] == "layers")
                {
                    layers = parts;
                }
            }
            midi.StartLoop(100);

            Driver driver = new Driver();
            int result = driver.Initialize();
            Console.WriteLine("X-keys: {0}", result);
            // 0 means the keypad was found; with none attached, Initialize answers 102.
            if (result == 0)
            {
                driver.SetupLayers(layers[1], layers[2]);
            }

            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            midi.StopLoop();
            midi.Close();
            // The same check keeps a driver that never initialized from being asked to exit.
            if (result == 0)
            {
                driver.PrepareForExit();
            }
        }
    }
}
