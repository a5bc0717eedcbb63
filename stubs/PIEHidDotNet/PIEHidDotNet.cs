// Stand-in for P.I. Engineering's HID library (namespace PIEHidDotNet), which NuGet does not
// serve, with an X-keys keypad behind it. A keypad is attached when PADDY_XKEYS names a file: its
// first line gives the PID (0x2A7 is the Pro MW-II), then each line is one input report in hex, or
// "error N", handed to the callbacks one every half second as keys pressed by a person. Each write
// to the keypad is printed on standard output. Only the members that PaddyDotNet calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace PIEHidDotNet
{
    public interface PIEDataHandler
    {
        void HandlePIEHidData(byte[] data, PIEDevice sourceDevice);
    }

    public interface PIEErrorHandler
    {
        void HandlePIEHidError(int error, PIEDevice sourceDevice);
    }

    public enum DataCallbackFilterType
    {
        AllDataOnChange,
    }

    public class PIEDevice
    {
        private string[] _lines;
        private Queue<byte[]> _reports = new Queue<byte[]>();
        private PIEErrorHandler _errorHandler;
        private bool _open;

        public int HidUsagePage { get; private set; }
        public int Pid { get; private set; }
        public int WriteLength { get { return 36; } }

        public static PIEDevice[] EnumeratePIE()
        {
            string file = Environment.GetEnvironmentVariable("PADDY_XKEYS");
            if (string.IsNullOrEmpty(file))
            {
                return new PIEDevice[0];
            }
            string[] lines = File.ReadAllLines(file);
            return new[] { new PIEDevice { HidUsagePage = 0x0C, Pid = Convert.ToInt32(lines[0], 16), _lines = lines.Skip(1).ToArray() } };
        }

        public int SetupInterface()
        {
            _open = true;
            return 0;
        }

        public void CloseInterface()
        {
            _open = false;
        }

        public void SetErrorCallback(PIEErrorHandler handler)
        {
            _errorHandler = handler;
        }

        public void SetDataCallback(PIEDataHandler handler, DataCallbackFilterType filter)
        {
            Thread thread = new Thread(() =>
            {
                foreach (string line in _lines)
                {
                    Thread.Sleep(500);
                    if (!_open)
                    {
                        break;
                    }
                    if (line.StartsWith("error "))
                    {
                        _errorHandler.HandlePIEHidError(int.Parse(line.Substring(6)), this);
                        continue;
                    }
                    byte[] report = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray();
                    lock (_reports)
                    {
                        _reports.Enqueue(report);
                    }
                    handler.HandlePIEHidData(report, this);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public int ReadData(ref byte[] data)
        {
            lock (_reports)
            {
                if (_reports.Count == 0)
                {
                    return 1;
                }
                data = _reports.Dequeue();
                return 0;
            }
        }

        public int WriteData(byte[] data)
        {
            Console.WriteLine("WriteData " + BitConverter.ToString(data).Replace("-", " "));
            return 0;
        }
    }
}
