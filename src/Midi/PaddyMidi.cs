/*
 * Bridges MIDI controllers and Lightroom sliders in both directions. AssignSlider builds paired
 * lookups between channel/control pairs and sliders. Once Open attaches it, the input handler
 * records incoming values in _controllerValues and echoes them to the other controls on the same
 * slider. StartLoop runs UpdateLoop on its own thread; while Lightroom shows the Develop module,
 * each pass pushes changed controller values into Lightroom and sends changed Lightroom values
 * back to the controllers. Open must come before StartLoop, since the loop sends to the output
 * device.
 */
using System;
using System.Collections.Generic;
using Midi;
using PaddyDotNet;
using PaddyDotNet.WindowManagement;
using System.Threading;

namespace PaddyDotNet.Midi
{
    public class PaddyMidi
    {
        private OutputDevice _outputDevice;
        private InputDevice _inputDevice;

        private WindowManager _windowManager;

        private Thread _loopThread;
        private int _loopSleepTime;
        private bool _continueLoop;

       
        /// <summary>
        /// One slider may be driven by several controls. This list is what
        /// inputDevice_ControlChange walks to echo a value and what UpdateMidiEncoders walks to
        /// send Lightroom's value.
        /// </summary>
        private Dictionary<LightroomSlider, List<MidiControl>> _sliderMidiMapping = new Dictionary<LightroomSlider, List<MidiControl>>();
        /// <summary>
        /// Reverse lookup that must stay in step with the map above. Each control drives exactly
        /// one slider, which AssignSlider enforces by returning 3 on a conflicting binding.
        /// </summary>
        private Dictionary<MidiControl, LightroomSlider> _midiSliderMapping = new Dictionary<MidiControl, LightroomSlider>();

        /// <summary>
        /// Latest value per slider as the controller side sees it. The input handler writes it and
        /// UpdateLightroomSliders reads it.
        /// </summary>
        private Dictionary<LightroomSlider, byte> _controllerValues = new Dictionary<LightroomSlider, byte>();
        /// <summary>
        /// Last value known to match on both sides. A controller value that differs from it gets
        /// pushed to Lightroom, and a Lightroom value that differs gets sent to the controllers.
        /// </summary>
        private Dictionary<LightroomSlider, byte> _previousValues = new Dictionary<LightroomSlider, byte>();

        private List<LightroomSlider> _sliderList = new List<LightroomSlider>();
        /// <summary>
        /// Serves only as the monitor object for the lock blocks in UpdateLoop and
        /// inputDevice_ControlChange; the text itself is never read.
        /// </summary>
        private string _lockobj = "Used to control access to _previousValues.";

        public PaddyMidi(WindowManager wm)
        {
            // Enum.GetValues yields every LightroomSlider member, so each later GetSliderValues
            // call asks for all of them, mapped or not.
            foreach (LightroomSlider slider in Enum.GetValues(typeof(LightroomSlider)))
            {
                _sliderList.Add(slider);
            }
            _windowManager = wm;
        }

        private void Initialize()
        {
            // Fresh tables on each entry into Develop, filled with the same byte on both sides.
            // Nothing differs yet, so UpdateLightroomSliders has nothing to push right away.
            _controllerValues = new Dictionary<LightroomSlider, byte>();
            _previousValues = new Dictionary<LightroomSlider, byte>();

            foreach (KeyValuePair<LightroomSlider, LightroomSliderValue> kvp in _windowManager.GetSliderValues(_sliderList))
            {
                _controllerValues.Add(kvp.Key, kvp.Value.Byte);
                _previousValues.Add(kvp.Key, kvp.Value.Byte);
            }
            // Sends every mapped slider's current value so the controllers start in step with
            // Lightroom.
            UpdateMidiEncoders(true);

            return;
        }

        /// <summary>
        /// Opens both devices; the input device delivers its control changes to
        /// inputDevice_ControlChange from then on.
        /// </summary>
        public void Open(int input, int output)
        {
            // An out-of-range index throws here. If it is the input index that fails, the output
            // device is already open at that point.
            _outputDevice = OutputDevice.InstalledDevices[output];
            _outputDevice.Open();
            _inputDevice = InputDevice.InstalledDevices[input];
            _inputDevice.Open();
            // The handler writes to _outputDevice, which is open by the time messages start
            // arriving.
            _inputDevice.ControlChange += inputDevice_ControlChange;
            _inputDevice.StartReceiving(null);
        }

        public void Close()
        {
            // Either device can still be null if Open was never called or failed part-way, so each
            // is checked before closing.
            if (_outputDevice != null && _outputDevice.IsOpen)
            {
                _outputDevice.Close();
            }
            if (_inputDevice != null && _inputDevice.IsOpen)
            {
               _inputDevice.ControlChange -= inputDevice_ControlChange;
               _inputDevice.Close();
            }
        }

        public void StartLoop(int time)
        {
            // Time is the pause in milliseconds between passes, handed to Thread.Sleep.
            _loopSleepTime = time;
            _continueLoop = true;
            // Each call starts a new thread, and the flag set just above is what keeps it running.
            _loopThread = new Thread(UpdateLoop);
            _loopThread.Start();
        }

        public void StopLoop()
        {
            // Only clears the flag. The loop thread exits after finishing its current pass and
            // sleep, and this call does not wait for it.
            _continueLoop = false;
        }
           
        /// <summary>
        /// Binds a MIDI channel/control pair to a slider. Returns 0 on success or when the same
        /// binding already exists, 1 for a channel outside 0..15, 2 for a control outside 0..127,
        /// and 3 when the pair is bound to a different slider. For example, AssignSlider(0, 7,
        /// Exposure) then AssignSlider(0, 7, Contrast) gives 0 then 3, while AssignSlider(1, 7,
        /// Exposure) adds a second control to Exposure.
        /// </summary>
        public int AssignSlider(int channel, int control, LightroomSlider slider)
        {
            if (channel < 0 || channel > 15)
            {
                return 1; 
            }
            else if (control < 0 || control > 127)
            {
                return 2;
            }

            // MidiControl's value equality lets this newly built object find an existing key.
            var controlKey = new MidiControl() { Channel = (Channel)channel, Control = (Control)control };

            if (_midiSliderMapping.ContainsKey(controlKey))
            {
                if (_midiSliderMapping[controlKey] == slider)
                {
                    return 0;
                }
                else
                {
                    return 3;
                }
            }
            else
            {
                // If either add throws, the catch removes whichever part was added, so the two
                // maps do not disagree about this pair.
                try
                {
                    _midiSliderMapping.Add(controlKey, slider);
                    if (!_sliderMidiMapping.ContainsKey(slider))
                    {
                        _sliderMidiMapping.Add(slider, new List<MidiControl>());
                    }
                    _sliderMidiMapping[slider].Add(controlKey);

                }
                catch (Exception)
                {
                    if (_midiSliderMapping.ContainsKey(controlKey))
                    {
                        _midiSliderMapping.Remove(controlKey);
                    }
                    if (_sliderMidiMapping.ContainsKey(slider) && _sliderMidiMapping[slider].Contains(controlKey))
                    {
                        _sliderMidiMapping[slider].Remove(controlKey);
                    }
                }

            }

            return 0;
        }
      

        /// <summary>
        /// Drops every binding in both maps. The value tables are left as they are.
        /// </summary>
        public void MidiAssignReset()
        {
            _midiSliderMapping.Clear();
            _sliderMidiMapping.Clear();
        }





        // This method is meant for encoder-based controllers.
        // This loops until the StopLoop method is executed, updating encoders as changes to Lightroom values happen.
        private void UpdateLoop()
        {
            // Reset whenever Lightroom leaves Develop, so each return to Develop re-reads every
            // value and resends all mapped sliders.
            bool initialized = false;
            while (_continueLoop)
            {
                // Lightroom must be in develop mode
                if (_windowManager.GetCurrentModule() == LightroomModule.Develop)
                {
                    if (!initialized)
                    {
                        this.Initialize();
                    }
                    initialized = true;

                    // Held across both passes so an incoming control change cannot rewrite
                    // _controllerValues while it is being enumerated or compared.
                    lock (_lockobj)
                    {
                        // Controller changes go to Lightroom first, then Lightroom is read back.
                        // Since _previousValues already holds the pushed value, a matching read
                        // sends nothing back.
                        UpdateLightroomSliders();
                        UpdateMidiEncoders(false);

                    }
                }
                else // Not in develop module
                {
                    initialized = false;
                }

                // The sleep runs whether or not Lightroom is in Develop, so the module is polled
                // at this interval.
                Thread.Sleep(_loopSleepTime);
            }
        }

        /// <summary>
        /// When updateAll is true, every mapped slider is sent whether or not it changed.
        /// </summary>
        private void UpdateMidiEncoders(bool updateAll)
        {
            Dictionary<LightroomSlider, LightroomSliderValue> sliders = _windowManager.GetSliderValues(_sliderList);
            foreach (KeyValuePair<LightroomSlider, LightroomSliderValue> kvp in sliders)
            {
                // A slider counts as changed when Lightroom's byte differs from _previousValues.
                if (updateAll || kvp.Value.Byte != _previousValues[kvp.Key])
                {
                    // Unmapped sliders are neither sent nor recorded, so their previous value
                    // stays at the reading taken in Initialize.
                    if (_sliderMidiMapping.ContainsKey(kvp.Key))
                    {
                        foreach (MidiControl control in _sliderMidiMapping[kvp.Key])
                        {
                            _outputDevice.SendControlChange(control.Channel, control.Control, kvp.Value.Byte);
                        }
                        _previousValues[kvp.Key] = kvp.Value.Byte;
                        // Setting the controller value too keeps it equal to the previous value,
                        // so UpdateLightroomSliders does not push the same value back into
                        // Lightroom.
                        _controllerValues[kvp.Key] = kvp.Value.Byte;
                    }
                }
            }
        }

        private void UpdateLightroomSliders()
        {
            foreach (KeyValuePair<LightroomSlider, byte> kvp in _controllerValues)
            {
                // Only sliders whose controller value moved since the last sync are written to
                // Lightroom.
                if (kvp.Value != _previousValues[kvp.Key])
                {
                    // Only raw files get the scale below. Temperature on any other file type takes
                    // the byte path, like every other slider.
                    if (kvp.Key == LightroomSlider.Temperature && _windowManager.GetCurrentFileType() == LightroomFileType.Raw)
                    {
                        // A raw file's Temperature runs on a four-part piecewise scale rather than a
                        // linear byte mapping: 0 is 2000, 71 is about 7846, 86 is about 10434, 108 is
                        // about 18888, and 127 is about 49999.
                        if (kvp.Value <= 71)
                        {
                            _windowManager.SetSliderValue(LightroomSlider.Temperature, kvp.Value * 82.34 + 2000);
                        }
                        else if (kvp.Value <= 86)
                        {
                            _windowManager.SetSliderValue(LightroomSlider.Temperature, (kvp.Value - 71) * 172.53 + 7846);
                        }
                        else if (kvp.Value <= 108)
                        {
                            // For example, byte 100 lands here, giving (100 - 86) * 384.27 + 10434
                            // = 15813.78.
                            _windowManager.SetSliderValue(LightroomSlider.Temperature, (kvp.Value - 86) * 384.27 + 10434);
                        }
                        else
                        {
                            _windowManager.SetSliderValue(LightroomSlider.Temperature, (kvp.Value - 108) * 1637.47 + 18888);
                        }
                    }
                    else
                    {
                        // Every other slider, and Temperature for non-raw files, is passed as the
                        // byte itself.
                        _windowManager.SetSliderValueByte(kvp.Key, kvp.Value);
                    }
                    // Marks the value as synced so the next pass does not send it again.
                    _previousValues[kvp.Key] = kvp.Value;
                }
            }
        }


        /// <summary>
        /// Handles each incoming control change. Messages for pairs with no binding are ignored.
        /// </summary>
        private void inputDevice_ControlChange(ControlChangeMessage msg)
        {
            MidiControl controlmsg = new MidiControl() { Channel = msg.Channel, Control = msg.Control };
            if (_midiSliderMapping.ContainsKey(controlmsg))
            {
                // Echoes the value to every other control bound to the same slider, skipping the
                // one it came from, so they all show the same position.
                foreach (MidiControl mc in _sliderMidiMapping[_midiSliderMapping[controlmsg]])
                {
                    if (mc.Channel != controlmsg.Channel || mc.Control != controlmsg.Control)
                    {
                        _outputDevice.SendControlChange(mc.Channel, mc.Control, msg.Value);
                    }
                }
                lock (_lockobj)
                {
                    // Only records the value; the loop's next pass writes it to Lightroom. The
                    // byte cast is lossless for MIDI's 0..127 data range.
                    _controllerValues[_midiSliderMapping[controlmsg]] = (byte)msg.Value;
                }
            }
        }


    }
}
