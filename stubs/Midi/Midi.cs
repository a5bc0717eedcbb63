// Stand-in for midi-dot-net (namespace Midi), which NuGet does not serve, with one MIDI controller
// behind it: one installed output device that writes each control change it is sent as a line on
// standard output, and one input device that, once receiving, delivers the control changes listed
// in the file that PADDY_MIDI_KNOBS names ("channel control value" a line) as knobs turned by a
// person, one every half second. Only the members that PaddyDotNet calls.
using System;
using System.IO;
using System.Threading;

namespace Midi
{
    public enum Channel
    {
    }

    public enum Control
    {
    }

    public class ControlChangeMessage
    {
        public ControlChangeMessage(Channel channel, Control control, int value)
        {
            Channel = channel;
            Control = control;
            Value = value;
        }

        public Channel Channel { get; private set; }
        public Control Control { get; private set; }
        public int Value { get; private set; }
    }

    /// <summary>
    /// Stands for the clock that midi-dot-net stamps incoming messages with; none is kept here.
    /// </summary>
    public class Clock
    {
    }

    public class OutputDevice
    {
        public static readonly OutputDevice[] InstalledDevices = { new OutputDevice() };

        public bool IsOpen { get; private set; }

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void SendControlChange(Channel channel, Control control, int value)
        {
            Console.WriteLine("ControlChange {0} {1} {2}", (int)channel, (int)control, value);
        }
    }

    public class InputDevice
    {
        public static readonly InputDevice[] InstalledDevices = { new InputDevice() };

        public delegate void ControlChangeHandler(ControlChangeMessage msg);
        public event ControlChangeHandler ControlChange;

        private bool _receiving;

        public bool IsOpen { get; private set; }

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            _receiving = false;
            IsOpen = false;
        }

        public void StartReceiving(Clock clock)
        {
            string file = Environment.GetEnvironmentVariable("PADDY_MIDI_KNOBS");
            string[] lines = string.IsNullOrEmpty(file) ? new string[0] : File.ReadAllLines(file);
            _receiving = true;
            Thread thread = new Thread(() =>
            {
                foreach (string line in lines)
                {
                    Thread.Sleep(500);
                    if (!_receiving)
                    {
                        break;
                    }
                    string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    ControlChange?.Invoke(new ControlChangeMessage((Channel)int.Parse(parts[0]), (Control)int.Parse(parts[1]), int.Parse(parts[2])));
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
