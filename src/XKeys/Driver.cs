using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PIEHidDotNet;

namespace PaddyDotNet.XKeys
{
    [ClassInterface(ClassInterfaceType.AutoDispatch), Guid("DBA758DF-7E3E-4D72-91BD-E80607668252"), ProgId("PaddyDotNet.XKeysDriver")]
    public class Driver : PIEDataHandler, PIEErrorHandler
    {
        [Guid("0F7689A3-F4DC-410D-9CB1-2A00F95A3149")]
        public delegate void KeyPressed(int layer, int key);

        private PIEDevice _device;
        private int[] _previousKeys; // Stores keys that the driver thinks are pressed.

        private bool _redLedOn = false;
        private bool _greenLedOn = false;

        IntPtr _paddyHandle = IntPtr.Zero;

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        private List<int> _layer2Keys = new List<int>();
        private List<int> _layer3Keys = new List<int>();

        string _lockObject = "This is a string that's used to manage multi-threaded access to _previousKeys.";

        public Driver()
        {
        }

        // The driver uses this to set up the drivers and the USB interface.
        public int Initialize()
        {
            // Get the first supported device.
            _device = GetFirstDevice();
            if (_device == null)
            {
                // Returned when no device matches the usage page and PIDs listed in
                // GetFirstDevice.
                return 102;
            }

            try
            {
                // Set up the interface with the USB driver.
                int result = _device.SetupInterface();
                // The data and error callbacks are registered only when setup returns 0. Any
                // non-zero setup code is passed back to the caller unchanged.
                if (result == 0)
                {
                    // Register ourselves as a data and error handler with the driver.
                    _device.SetDataCallback(this, DataCallbackFilterType.AllDataOnChange);
                    _device.SetErrorCallback(this);
                }
                return result; // return the result of the Setup operation
            }
            catch (Exception)
            {
                // Returned when setup throws, so the caller can tell it apart from a setup failure
                // code.
                return 2;
            }
        }

        /// <summary>
        /// Multiplies a * b count times, then returns the result.
        /// </summary>
        public int Mult(int a, int b, int count)
        {
            int result = 0;
            // The result equals a*b*count, and it is 0 when count is zero or negative.
            for (int i = 0; i < count; i++)
            {
                result = result + (a * b);
            }

            return result;
        }

        public void SetupLayers(string layer2Keys, string layer3Keys)
        {
            // Both lists are cleared first, so a null or empty argument leaves that layer with no
            // keys.
            _layer2Keys.Clear();
            _layer3Keys.Clear();

            if (!string.IsNullOrEmpty(layer2Keys))
            {
                // Entries are comma-separated key numbers. int.Parse throws on an entry that is
                // not a number, and a duplicate is added twice.
                string[] keys = layer2Keys.Split(',');
                foreach (string key in keys)
                {
                    _layer2Keys.Add(int.Parse(key));
                }
            }

            if (!string.IsNullOrEmpty(layer3Keys))
            {
                string[] keys = layer3Keys.Split(',');
                foreach (string key in keys)
                {
                    _layer3Keys.Add(int.Parse(key));
                }
            }
        }

        public void PrepareForExit()
        {
            // This must be called only after Initialize has found a device, because _device is
            // null until then.
            _device.CloseInterface();
        }

        //return the first supported device we can find
        private static PIEDevice GetFirstDevice()
        {
            PIEDevice[] aDevices;
            PIEDevice deviceFound=null;

            aDevices = PIEDevice.EnumeratePIE();

            foreach (PIEDevice myPieDevice in aDevices)
            {               
                // Only devices on HID usage page 0x0C with PID 0x02A7 or 0x0291 are accepted. The
                // first match in enumeration order is used.
                if (myPieDevice.HidUsagePage == 0x0C) 
                {
                    if ((myPieDevice.Pid == (int)XKeysModelPid.ProMWII) || (myPieDevice.Pid == 0x0291))
                    {
                        deviceFound = myPieDevice;
                        break;
                    }

                }
            }

            aDevices = null;
            return deviceFound;            
        }

        /// <summary>
        /// Sets the red LED. True is on.
        /// </summary>
        /// <returns>Returns whether or not the operation was successful.</returns>
        public bool SetRedLed(bool on)
        {
            _redLedOn = on;
            return SetLeds(_greenLedOn, on);
        }

        /// <summary>
        /// Sets the green LED. True is on.
        /// </summary>
        /// <returns>Returns whether or not the operation was successful.</returns>
        public bool SetGreenLed(bool on)
        {
            _greenLedOn = on;
            return SetLeds(on, _redLedOn);
        }

        /// <summary>
        /// Sets the green and red LEDs. True is on.
        /// </summary>
        /// <returns>Returns whether or not the operation was successful.</returns>
        public bool SetLeds(bool green, bool red)
        {
            _greenLedOn = green;
            _redLedOn = red;

            int ledByteOffset = 0;

            // The byte that holds the LED bits depends on the model. It is byte 8 for ProSE and
            // byte 7 for ProMWII.
            switch ((XKeysModelPid)_device.Pid)
            { 
                // PAD58SE
                case XKeysModelPid.ProSE:
                    ledByteOffset = 8;
                    break;
                // PAD58MW-II
                case XKeysModelPid.ProMWII:
                    ledByteOffset = 7;
                    break;
                default:
                    break;
            }

            // Each model has a different number of bytes needed to be sent in order to talk to it.
            var data = new byte[_device.WriteLength];

            // Start off with all 0s.
            for (int i = 0; i < _device.WriteLength - 1; i++)
            {
                data[i] = 0;
            }

            // Set the Red and Green LED bits.
            data[0] = 0x02;
            data[1] = 0xBA;
            // Both LED bits share the byte at ledByteOffset, so each write masks only its own bit:
            // red is 0x80 and green is 0x40. With an unknown model the offset stays 0 and the bits
            // land on the leading 0x02 byte.
            data[ledByteOffset] = _redLedOn ? (byte)(data[ledByteOffset] | 0x80) : (byte)(data[ledByteOffset] & ~0x80);
            data[ledByteOffset] = _greenLedOn ? (byte)(data[ledByteOffset] | 0x40) : (byte)(data[ledByteOffset] & ~0x40);

            // Send the data to the device.
            int result = _device.WriteData(data);
            if (result != 0)
            {
                return false;
            }

            return true;
        }

        #region PIEDataHandler Members
        public void HandlePIEHidData(byte[] data, PIEDevice sourceDevice)
        {
            // Handle incoming reports.
            byte[] buffer = null;

            // This loop keeps reading until ReadData returns non-zero, so every queued report is
            // handled in one callback.
            while (sourceDevice.ReadData(ref buffer) == 0)
            {
                int mode = 0;
                List<int> held;
                List<int> pressed;
                List<int> released;
                GetPressedKeys(buffer, out held, out pressed, out released);

                bool on2 = false;
                bool on3 = false;

                // A layer key counts whether it was just pressed or is still held. It is removed
                // from the pressed list, so the layer key itself is never sent to the window as a
                // key press.
                foreach (int key in _layer2Keys)
                {
                    if (pressed.Contains(key))
                    {
                        // Remove the key from the pressed list.
                        pressed.Remove(key);
                        on2 = true;
                    }
                    else if (held.Contains(key))
                    {
                        // Remove the key from the held list.
                        held.Remove(key);
                        on2 = true;
                    }
                }

                foreach (int key in _layer3Keys)
                {
                    if (pressed.Contains(key))
                    {
                        // Remove the key from the pressed list.
                        pressed.Remove(key);
                        on3 = true;
                    }
                    else if (held.Contains(key))
                    {
                        // Remove the key from the held list.
                        held.Remove(key);
                        on3 = true;
                    }
                }

                // The LEDs are rewritten on every report, even when the layer state has not
                // changed.
                SetRedLed(on3);
                SetGreenLed(on2);

                // The mode sent as wParam is 1 with no layer key, 2 with layer 2 only, 3 with
                // layer 3 only, and 4 with both.
                if (on2 == true && on3 == true)
                    mode = 4;
                else if (on2 == false && on3 == true)
                    mode = 3;
                else if (on2 == true && on3 == false)
                    mode = 2;
                else
                    mode = 1;

                // Only newly pressed keys are sent. Held and released keys produce no message.
                foreach (int key in pressed)
                {
                    SendMessage(PaddyHandle, 0x4001, mode, key);
                }
            }
        }

        private void GetPressedKeys(byte[] data, out List<int> held, out List<int> pressed, out List<int> released)
        {
            int maxKeys = 0;
            pressed = new List<int>();
            released = new List<int>();
            held = new List<int>();

            List<int> oldPressed = new List<int>();
            List<int> newPressed = new List<int>();
            List<int> prevKeys = new List<int>();

            // The previous set is copied under the lock, so the comparison below runs on a
            // snapshot. The stored array is replaced only at the end.
            lock (_lockObject)
            {
                if (_previousKeys != null)
                    prevKeys.AddRange(_previousKeys);
            }

            switch ((XKeysModelPid)_device.Pid)
            {
                // PAD58SE
                // PAD58MW-II
                case XKeysModelPid.ProSE:
                case XKeysModelPid.ProMWII:
                    newPressed.AddRange(XKeysKeyParsers.GetPressedKeys_Pro58(data));
                    maxKeys = 58;
                    break;
                default:
                    break;
            }

            // Keys are numbered from 1 to maxKeys. For an unlisted model maxKeys stays 0, so
            // nothing counts as pressed, held or released and _previousKeys becomes empty.
            for (int i = 1; i <= maxKeys; i++)
            {
                if (newPressed.Contains(i) && !prevKeys.Contains(i))
                {
                    pressed.Add(i);
                }
                else if (prevKeys.Contains(i) && !newPressed.Contains(i))
                {
                    released.Add(i);
                }
                else if (prevKeys.Contains(i) && newPressed.Contains(i))
                {
                    held.Add(i);
                }
            }

            // The next report is compared against this set. It holds keys that were just pressed
            // plus keys still held, and leaves out the released ones. Example: if the previous set
            // was {3,5} and the new report is {5,7}, then 7 is pressed, 5 is held, 3 is released,
            // and {7,5} is stored.
            oldPressed.AddRange(pressed);
            oldPressed.AddRange(held);

            lock (_lockObject)
            {
                _previousKeys = oldPressed.ToArray();
            }
        }

        #endregion

        #region PIEErrorHandler Members
        public void HandlePIEHidError(int error, PIEDevice sourceDevice)
        {
            // The error code is sent as both wParam and lParam.
            SendMessage(PaddyHandle, 0x4002, error, error);
        }

        #endregion

        IntPtr PaddyHandle
        {
            get
            {
                // A zero handle means the window has not been found yet. The lookup runs again on
                // each access until it succeeds, and after that the handle is cached.
                if (_paddyHandle.ToInt32() == 0)
                {
                    _paddyHandle = FindWindow(null, "Paddy.exe");
                }

                return _paddyHandle;
            }
        }
    }
}
