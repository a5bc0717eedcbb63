/*
 * Reads and drives the controls of another application's main frame window through Win32 messages.
 * It finds that frame by window class, lists all its descendant windows into per-class lists, and
 * addresses a control by class name plus a 1-based position in its list. Slider reads and writes
 * look up a mapping from an XML control map, keyed by slider, process version and file type, and
 * then shift the control number by the current HSL / Color / B&W panel state. Values convert
 * between the control's literal text, a percent of the mapped range and a 0–127 step, with a
 * piecewise scale for raw Temperature. The handle table is rebuilt whenever a lookup misses, under
 * one lock, and the map dictionary sits under a second lock.
 */
using System.Threading;
using System;
using System.Collections.Generic;
using System.Text;
using PaddyDotNet.ControlMapping;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;

namespace PaddyDotNet.WindowManagement
{
    public class WindowManager
    {
        /// <summary>
        /// Maps a window class name to that class's handles in the order EnumChildWindows reported
        /// them, so a control's number is its 1-based index in this list; RefreshHandles replaces
        /// the whole dictionary rather than clearing it.
        /// </summary>
        private Dictionary<string, List<IntPtr>> _handles = new Dictionary<string, List<IntPtr>>();
        /// <summary>
        /// Holds the enumeration callback in a field so the delegate stays reachable while native
        /// code calls it during RefreshHandles.
        /// </summary>
        private Win32Api.EnumWindowsProcPtr _ptr;
        
        /// <summary>
        /// The deserialized XML map; after load it is only read through _controlDictionary.
        /// </summary>
        private ControlMap _controlMap;
        /// <summary>
        /// Three-level lookup: slider, then process version, then file type, down to the single map
        /// entry used for that combination.
        /// </summary>
        private Dictionary<LightroomSlider, Dictionary<LightroomProcess, Dictionary<LightroomFileType, ControlMapEntry>>> _controlDictionary;
        /// <summary>
        /// Fallback panel state that GetHslPanelState returns when the window count matches none of
        /// its known cases; it is set once, in the constructor.
        /// </summary>
        private LightroomHslPanelState _currentHslPanelState;

        /// <summary>
        /// These strings only serve as monitors for lock statements; _lockObj guards _handles.
        /// </summary>
        private string _lockObj = "Lock object to control access to _handles.";
        /// <summary>
        /// Guards _controlMap and _controlDictionary together, both while they are built and while
        /// entries are looked up.
        /// </summary>
        private string _controlMapLock = "Lock object used to control access to both of the above control mapping objects";

        /// <summary>
        /// Construction talks to the live application: it enumerates windows, reads ControlMap.xml
        /// from disk and reads the panel state, so it throws if the map file can't be opened or
        /// parsed.
        /// </summary>
        public WindowManager()
        {
            // The callback must exist before RefreshHandles runs, because RefreshHandles passes
            // _ptr to EnumChildWindows.
            _ptr = new Win32Api.EnumWindowsProcPtr(EnumWindowsProc);
            // Handles must be filled before GetHslPanelState below, which counts windows and reads
            // control text through them.
            RefreshHandles();
            ReadControlMap();

            // At this point _currentHslPanelState still holds its default value, so that default
            // is what the call falls back to if the count is unrecognized.
            _currentHslPanelState = GetHslPanelState();
        }

        /// <summary>
        /// Counts every descendant of the windowNumber-th window of windowClass whose own class is
        /// also windowClass; this is called without a refresh, so a missing parent handle goes to
        /// EnumChildWindows as IntPtr.Zero.
        /// </summary>
        public int CountWindows(string windowClass, int windowNumber)
        {
            int windowCount = 0;

            // The anonymous delegate captures windowCount, so each callback increments the local
            // that is returned after enumeration ends; returning true keeps enumeration going.
            Win32Api.EnumWindowsProcPtr ptr = delegate(IntPtr hWnd, int lParam)
            {
                if (GetWindowClass(hWnd) == windowClass)
                    windowCount++;

                return true;
            };

            Win32Api.EnumChildWindows(GetControlHandle(windowClass, windowNumber, false), ptr, 0);

            return windowCount;
        }

        /// <summary>
        /// Uses the default of refreshing the handle table once when the cached handle is gone.
        /// </summary>
        public string GetControlText(string controlClass, int number)
        {
            return GetControlText(controlClass, number, true);
        }

        /// <summary>
        /// Resolves the class and number to a handle first; if no handle is found, IntPtr.Zero is
        /// passed on to the static overload.
        /// </summary>
        public string GetControlText(string controlClass, int number, bool refreshIfInvalid)
        {
            return GetControlText(GetControlHandle(controlClass, number, refreshIfInvalid));
        }

        /// <summary>
        /// Asks the window for its text length, then reads the text into a buffer one larger to
        /// hold the terminator; a length of zero or less yields an empty string.
        /// </summary>
        public static string GetControlText(IntPtr hWnd)
        {
            StringBuilder ret = new StringBuilder();

            int len = Win32Api.SendMessage(hWnd, Win32Api.WM_GETTEXTLENGTH, 0, 0).ToInt32();
            if (len > 0)
            {
                // Capacity is len + 1, and passing ret.Capacity tells WM_GETTEXT how much room
                // there is, including the terminating null.
                ret = new StringBuilder(len + 1);
                Win32Api.SendMessage(hWnd, Win32Api.WM_GETTEXT, ret.Capacity, ret);
            }

            return ret.ToString();
        }

        /// <summary>
        /// Resolves the control with one refresh allowed when the cached handle is invalid.
        /// </summary>
        public void SetControlText(string controlClass, int number, string text)
        {
            SetControlText(controlClass, number, true, text);
        }

        public void SetControlText(string controlClass, int number, bool refreshIfInvalid, string text)
        {
            SetControlText(GetControlHandle(controlClass, number, refreshIfInvalid), text);
        }


        /// <summary>
        /// The text is set first and the key press follows, so the control sees its new content
        /// before the Enter keystroke arrives.
        /// </summary>
        public static void SetControlText(IntPtr hWnd, string text)
        {
            Win32Api.SendMessage(hWnd, Win32Api.WM_SETTEXT, 0, text);
            Win32Api.SendMessage(hWnd, Win32Api.WM_KEYDOWN, 13, 0);   // Press enter to confirm changes
            Win32Api.SendMessage(hWnd, Win32Api.WM_KEYUP, 13, 0);
        }

        /// <summary>
        /// Validity and visibility checks come in three layers like the text calls: name and number
        /// with refresh, name and number with an explicit refresh flag, then a raw handle.
        /// </summary>
        public bool IsWindowValid(string controlName, int number)
        {
            return IsWindowValid(controlName, number, true);
        }

        public bool IsWindowValid(string controlName, int number, bool refreshIfInvalid)
        {
            return IsWindowValid(GetControlHandle(controlName, number, refreshIfInvalid));
        }

        /// <summary>
        /// A handle that was never found reaches here as IntPtr.Zero.
        /// </summary>
        public static bool IsWindowValid(IntPtr hWnd)
        {
            return Win32Api.IsWindow(hWnd);
        }

        /// <summary>
        /// Like IsWindowValid, resolves the handle with one refresh allowed before asking whether
        /// the window is visible.
        /// </summary>
        public bool IsWindowVisible(string controlName, int number)
        {
            return IsWindowVisible(controlName, number, true);
        }

        public bool IsWindowVisible(string controlName, int number, bool refreshIfInvalid)
        {
            return IsWindowVisible(GetControlHandle(controlName, number, refreshIfInvalid));
        }

        public static bool IsWindowVisible(IntPtr hWnd)
        {
            return Win32Api.IsWindowVisible(hWnd);
        }

        /// <summary>
        /// Returns the cached handle when it still names a live window; otherwise rebuilds the
        /// table once and retries with refreshing turned off, so there is never more than one
        /// refresh per call, and IntPtr.Zero comes back when the control still can't be found.
        /// </summary>
        private IntPtr GetControlHandle(string controlClass, int number, bool refreshIfInvalid)
        {
            lock (_lockObj)
            {
                // The tests run in order and stop early, so a number of 0 or below, an unknown
                // class or a number beyond the list never reaches the indexer; number - 1 turns
                // the 1-based control number into a list index, e.g. control 3 is element 2.
                if (number > 0 && _handles.ContainsKey(controlClass) && _handles[controlClass].Count >= number && IsWindowValid(_handles[controlClass][number - 1]))
                {
                    return _handles[controlClass][number - 1];
                }
                else if (refreshIfInvalid)
                {
                    RefreshHandles();
                    // Passing false makes this recursion stop after one level even if the control
                    // is still missing.
                    return GetControlHandle(controlClass, number, false);
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Rebuilds _handles from the application's current child windows; it runs on demand from
        /// GetControlHandle and GetCurrentModule as well as in the constructor.
        /// </summary>
        private void RefreshHandles()
        {
            // The frame is looked up by window class only, with no title, before the lock is
            // taken.
            IntPtr hWnd = Win32Api.FindWindow("AgWinMainFrame", null);
            // The lock covers replacing the dictionary and the enumeration, the only place
            // EnumWindowsProc adds entries, so no look-up sees it half filled; GetControlHandle
            // calls this while already holding _lockObj, which works because Monitor locks are
            // re-entrant.
            lock (_lockObj)
            {
                _handles = new Dictionary<string, List<IntPtr>>();
                Win32Api.EnumChildWindows(hWnd, _ptr, 0);
            }
        }

        /// <summary>
        /// EnumChildWindows calls this once per descendant window; the first window of a class
        /// creates that class's list, so lists are never empty.
        /// </summary>
        private bool EnumWindowsProc(IntPtr hwnd, int lParam)
        {
            string windowClass = GetWindowClass(hwnd);

            if (!_handles.ContainsKey(windowClass))
                _handles.Add(windowClass, new List<IntPtr>());

            _handles[windowClass].Add(hwnd);

            // Returning true asks EnumChildWindows to keep enumerating, so every descendant lands
            // in the table.
            return true;
        }

        /// <summary>
        /// Reads a window's class name into a 257-character buffer, of which 256 is passed as the
        /// limit, so one slot is left for the terminator.
        /// </summary>
        private string GetWindowClass(IntPtr hWnd)
        {
            StringBuilder windowClass = new StringBuilder(256 + 1);
            Win32Api.GetClassName(hWnd, windowClass, 256);
            return windowClass.ToString();
        }

        /// <summary>
        /// Refreshes the handle table and tries once more only when no known module view is
        /// visible, because GetCurrentModuleInternal never refreshes on its own.
        /// </summary>
        public LightroomModule GetCurrentModule()
        {
            LightroomModule ret = GetCurrentModuleInternal();

            // A second None after the refresh is returned as is.
            if (ret == LightroomModule.None)
            {
                RefreshHandles();
                ret = GetCurrentModuleInternal();
            }

            return ret;
        }

        /// <summary>
        /// Reads the process version from the text of ComboBox 26 and maps it to an enum value;
        /// this throws ModuleException outside the Develop module.
        /// </summary>
        public LightroomProcess GetCurrentProcess()
        {
            EnforceModule(LightroomModule.Develop);

            // Takes the four characters at index 1 and parses them as an integer, e.g. text that
            // carries "2012" at positions 1 to 4 gives 2012; text shorter than five characters, or
            // non-digits there, throws.
            int version = int.Parse(GetControlText("ComboBox", 26).Substring(1, 4));

            //process version defaults to 2010
            switch (version)
            {
                // Both 2003 and 2010 map to Process2010, as does any year not listed.
                case 2003:
                case 2010:
                    return LightroomProcess.Process2010;
                case 2012:
                    return LightroomProcess.Process2012;
                default:
                    //process version defaults to 2010
                    return LightroomProcess.Process2010;
            }
        }

        /// <summary>
        /// File type is inferred from whether Edit 168 shows any text: empty means Jpeg, anything
        /// else means Raw; like GetCurrentProcess it throws outside Develop.
        /// </summary>
        public LightroomFileType GetCurrentFileType()
        {
            EnforceModule(LightroomModule.Develop);

            if (string.IsNullOrEmpty(GetControlText("Edit", 168)))
            {
                return LightroomFileType.Jpeg;
            }
            else
            {
                return LightroomFileType.Raw;
            }
        }

        /// <summary>
        /// Wraps the one slider in an array and picks its value back out of the dictionary that
        /// GetSliderValues returns.
        /// </summary>
        public LightroomSliderValue GetSliderValue(LightroomSlider slider)
        {
            return GetSliderValues(new LightroomSlider[] { slider })[slider];
        }

        /// <summary>
        /// Returns one value per slider, all read against the same process version, file type and
        /// panel state taken once before the loop.
        /// </summary>
        public Dictionary<LightroomSlider, LightroomSliderValue> GetSliderValues(IEnumerable<LightroomSlider> sliders)
        {
            Dictionary<LightroomSlider, LightroomSliderValue> ret = new Dictionary<LightroomSlider, LightroomSliderValue>();

            // Both of these calls enforce the Develop module, so outside Develop this method
            // throws ModuleException before it reads any slider.
            LightroomProcess process = GetCurrentProcess();
            LightroomFileType fileType = GetCurrentFileType();

            // The panel state is read once here and passed to every slider, rather than recounted
            // for each one.
            LightroomHslPanelState state = GetHslPanelState();

            ControlMapEntry entry;

            foreach (LightroomSlider slider in sliders)
            {
                // Only the dictionary look-up is locked; the window reads that follow run outside
                // the lock. A slider with no entry for this process and file type throws
                // KeyNotFoundException.
                lock (_controlMapLock)
                {
                    entry = _controlDictionary[slider][process][fileType];
                }

                // The entry is cast to SliderMapping, which throws if it is some other kind of
                // ControlMapEntry; a slider listed twice in sliders makes Add throw
                // ArgumentException.
                ret.Add(slider, GetSliderValue((SliderMapping)entry, state));
            }

            return ret;
        }

        /// <summary>
        /// Builds a value in three forms: the literal number shown in the control, a percent of the
        /// mapped range, and a 0–127 step. Each early return leaves ControlFound false and the
        /// numbers at their defaults.
        /// </summary>
        private LightroomSliderValue GetSliderValue(SliderMapping entry, LightroomHslPanelState hslState)
        {
            LightroomSliderValue ret = new LightroomSliderValue();
            ret.Entry = entry;

            // A ControlNumber of 0 in the map marks a slider with no control for this process and
            // file type.
            if (entry.ControlNumber == 0)
            {
                ret.ControlFound = false;
                return ret;
            }

            // int.MinValue is the sentinel GetControlNumber uses when the current panel state does
            // not show this slider.
            int controlNumber = GetControlNumber(entry, hslState);
            if (controlNumber == int.MinValue)
            {
                ret.ControlFound = false;
                return ret;
            }
            
            // This goes through the refreshing overload, so a stale handle triggers at most one
            // rebuild of the handle table.
            string controlText = GetControlText(entry.ControlClass, controlNumber);
            if (string.IsNullOrEmpty(controlText))
            {
                ret.ControlFound = false;
                return ret;
            }
            else
            {
                ret.ControlFound = true;
                // Signs in the control text are written with a space after them; "− 30" becomes
                // "-30" and "+ 25" becomes "25" before parsing. double.Parse uses the current
                // culture and throws on text that isn't a number.
                ret.LiteralValue = double.Parse(controlText.Replace("− ", "-").Replace("+ ", ""));
            }

            // A value at the range minimum maps straight to 0 percent and step 0, and both
            // calculations below are skipped.
            if (ret.LiteralValue == entry.ValueMin)
            {
                ret.Percent = 0;
                ret.Byte = 0;
            }
            else
            {
                // Worked example for the linear branch, with a range of -100 to 100 and text "+
                // 25": valueRange = 200 and literalValueDelta = 125.
                double valueRange = entry.ValueMax - entry.ValueMin;
                double literalValueDelta = ret.LiteralValue - entry.ValueMin;

                // Only raw-file Temperature uses the piecewise scale; every other slider,
                // including Temperature on other file types, uses the linear branch.
                if (entry.Slider == LightroomSlider.Temperature && entry.FileType == LightroomFileType.Raw)
                {
                    
                    // The literal values above 2000 are not distributed evenly across control values 0 through 127.
                    // These approximations are calculated from the data available in out test environment. The formula below
                    // gives us pretty good values with 0 as the min and 127 as the max. However, we will use these function
                    // to calculate our percentages so we don't have respond incorrectly when these approximations vary 
                    // slightly from the actually values Adobe uses. For example, 42 can come out to be either
                    // 5177 or 5178 and we want this to represent 42 no matter which number Lightroom internally uses.
                    //
                    // These functions round to the nearest byte value rather than truncating like they do above.
                    // After a lot of testing in Lightroom, the rounded value looks to be much closer to accurate than the truncated value.
                    //
                    // I'm sure these numbers are published somewhere by Adobe, but we don't have access to those so it's back 
                    // to the old fashioned trial and error method to figure them out :)
                    if (ret.LiteralValue >= 18888)
                    {
                        // The bands start at 18888, 10434 and 7846, which map to steps 108, 86 and
                        // 71, and the lowest band runs from 2000 at step 0; e.g. 8000 gives (8000
                        // - 7846) / 172.53 + 71 = 71.89, which rounds to 72. SetSliderValueByte
                        // applies the same thresholds in reverse.
                        ret.Byte = (byte)Math.Round((((ret.LiteralValue - 18888.00) / 1637.47) + 108.00), 0);
                    }
                    else if (ret.LiteralValue >= 10434)
                    {
                        ret.Byte = (byte)Math.Round((((ret.LiteralValue - 10434.00) / 384.27) + 86.00), 0);
                    }
                    else if (ret.LiteralValue >= 7846)
                    {
                        ret.Byte = (byte)Math.Round((((ret.LiteralValue - 7846.00) / 172.53) + 71.00), 0);
                    }
                    else
                    {
                        // Everything below 7846 falls in this band, with 2000 as step 0; e.g. 4000
                        // gives 2000 / 82.34 = 24.29, which rounds to 24.
                        ret.Byte = (byte)Math.Round((((ret.LiteralValue - 2000.00) / 82.34) + 0.00), 0);
                    }

                    // Here the percent is derived from the rounded step, so step 72 gives 72 / 127
                    // * 100 = 56.69 percent rather than a percent of the literal range.
                    ret.Percent = (ret.Byte / 127.0) * 100.0;

                }
                else
                {
                    // For the example above, 125 / 200 * 100 = 62.5 percent.
                    ret.Percent = (literalValueDelta / valueRange) * 100.0;
                    // For the example, 125 * 127 / 200 = 79.375, which rounds to step 79;
                    // Math.Round sends exact halves to the even neighbour, so 0.5 becomes 0.
                    ret.Byte = (byte)Math.Round((literalValueDelta * 127.0) / valueRange);
                }
            }

            return ret;
        }

        /// <summary>
        /// The map entry comes from GetControlMapEntry, which reads the process version and file
        /// type and so throws ModuleException outside Develop; the panel state is read fresh for
        /// each call.
        /// </summary>
        public bool SetSliderValue(LightroomSlider slider, double value)
        {
            return SetSliderValue((SliderMapping)(GetControlMapEntry(slider)), GetHslPanelState(), value);
        }

        /// <summary>
        /// Same look-up as SetSliderValue; the percent is turned into a literal value inside the
        /// private overload.
        /// </summary>
        public bool SetSliderValuePercent(LightroomSlider slider, double value)
        {
            return SetSliderValuePercent((SliderMapping)(GetControlMapEntry(slider)), GetHslPanelState(), value);
        }

        /// <summary>
        /// Same look-up again; the step is converted through the raw Temperature scale or through a
        /// percent.
        /// </summary>
        public bool SetSliderValueByte(LightroomSlider slider, byte value)
        {
            return SetSliderValueByte((SliderMapping)(GetControlMapEntry(slider)), GetHslPanelState(), value);
        }

        /// <summary>
        /// Writes a literal value into the slider's control and returns false only when the control
        /// can't be located; true means the text and the Enter keystroke were sent, not that the
        /// application accepted them.
        /// </summary>
        private bool SetSliderValue(SliderMapping entry, LightroomHslPanelState hslState, double value)
        {
            if (entry.ControlNumber == 0)
                return false;

            int controlNumber = GetControlNumber(entry, hslState);
            if (controlNumber == int.MinValue)
                return false;

            // The value is rounded to the entry's ValuePrecision decimals and formatted with the
            // current culture, e.g. 12.345 with precision 1 is sent as "12.3".
            SetControlText(entry.ControlClass, controlNumber, Math.Round(value, entry.ValuePrecision).ToString());

            return true;
        }

        /// <summary>
        /// Turns a percent into a literal value on the entry's range, e.g. 75 percent of -100..100
        /// gives 200 * 0.75 = 150, plus -100 = 50.
        /// </summary>
        private bool SetSliderValuePercent(SliderMapping entry, LightroomHslPanelState hslState, double value)
        {
            double range = entry.ValueMax - entry.ValueMin;
            // Values outside 0..100 are not clamped, so they map to literals beyond the entry's
            // range.
            value = range * (value / 100.00);
            value += entry.ValueMin;

            return SetSliderValue(entry, hslState, value);
        }

        /// <summary>
        /// Reverse of the step reading in GetSliderValue: raw Temperature uses the piecewise bands,
        /// every other slider goes through a percent.
        /// </summary>
        private bool SetSliderValueByte(SliderMapping entry, LightroomHslPanelState hslState, byte value)
        {
            // A raw file's Temperature step goes back on the piecewise scale GetSliderValue reads
            // it on, e.g. 39 becomes 39 * 82.34 + 2000 = 5211.
            if (entry.Slider == LightroomSlider.Temperature && entry.FileType == LightroomFileType.Raw)
            {
                // Each band's thresholds match the reading side, so a written step reads back as
                // the same step; e.g. 72 becomes (72 - 71) * 172.53 + 7846 = 8018.53, which reads
                // back as 71 + 1 = 72 before the precision rounding in SetSliderValue.
                if (value >= 108)
                    return SetSliderValue(entry, hslState, (value - 108) * 1637.47 + 18888);
                else if (value >= 86)
                    return SetSliderValue(entry, hslState, (value - 86) * 384.27 + 10434);
                else if (value >= 71)
                    return SetSliderValue(entry, hslState, (value - 71) * 172.53 + 7846);
                else
                    return SetSliderValue(entry, hslState, value * 82.34 + 2000);
            }

            // Dividing by 1.27 turns a step into a percent, e.g. 127 becomes 100 and 64 becomes
            // 50.39.
            return SetSliderValuePercent(entry, hslState, value / 1.27);
        }

        /// <summary>
        /// Works out which numbered control holds a slider under the given panel state, starting
        /// from the map's ControlNumber and returning int.MinValue when the slider is not shown in
        /// that state.
        /// </summary>
        private int GetControlNumber(ControlMapEntry entry, LightroomHslPanelState hslState)
        {
            SliderMapping sliderEntry = entry as SliderMapping;
            // With no offset and no HSL or B&W rule matching, this base number is returned
            // unchanged, which is also the case for B&W luminosity sliders while the B&W view is
            // open.
            int ret = entry.ControlNumber;

            // If ControlAfterOffset exists on the enrty
            if (entry.ControlAfterOffset > 0)
            {
                // A positive ControlAfterOffset moves the control past the slider block the panel
                // currently shows; GetOffset gives a nonzero shift only for offset number 1.
                ret = ret + GetOffset(hslState, entry.ControlAfterOffset);
            }
            // Else if this is an HSL slider
            else if (sliderEntry != null && IsHslSlider(sliderEntry.Slider) && hslState != LightroomHslPanelState.BlackAndWhiteOpen)
            {
                // HSL sliders are renumbered from their own base entry according to the open view,
                // except in the B&W view, where they fall through to the next test.
                ret = GetHslSliderNumber(sliderEntry.Slider, entry, hslState);
            }
            // Else if this is a B&W luminosity slider
            // and we are in non-B&W mode || this is an HSL slider and we are in B&W mode
            // then this slider doesn't exist in the current module
            else if ((sliderEntry != null && IsBlackAndWhiteLuminositySlider(sliderEntry.Slider) && hslState != LightroomHslPanelState.BlackAndWhiteOpen) || (IsHslSlider(sliderEntry.Slider) && hslState == LightroomHslPanelState.BlackAndWhiteOpen))
            {
                // Callers treat int.MinValue as "control not found" and report or return failure
                // without touching any window.
                return int.MinValue;
            }

            return ret;
        }

        /// <summary>
        /// Lays out the 24 color sliders relative to the requested slider's own map entry; states
        /// not listed for a slider fall out of its inner switch and return int.MinValue.
        /// </summary>
        private int GetHslSliderNumber(LightroomSlider slider, ControlMapEntry entry, LightroomHslPanelState state)
        {
            // HSL views group by property: hue sliders are 0–7, saturation 8–15 and luminosity
            // 16–23, with colors in order red to magenta; a view showing only one property uses
            // just the color index.
            int hueOffset = 0;
            int saturationOffset = 8;
            int luminosityOffset = 16;
            // Color views group by color in threes, hue then saturation then luminosity, so a
            // color's block starts at 3 times its index; a single-color view uses just 0, 1 or 2.
            int redOffset = 0;
            int orangeOffset = 3;
            int yellowOffset = 6;
            int greenOffset = 9;
            int aquaOffset = 12;
            int blueOffset = 15;
            int purpleOffset = 18;
            int magentaOffset = 21;

            // Despite its name this is the base number of the requested slider's own entry, not of
            // a hue slider's entry.
            int hueControlNumber = entry.ControlNumber;

            switch (slider)
            {
                case LightroomSlider.ColorRedHue:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + hueOffset;
                        case LightroomHslPanelState.HslHueOpen:
                            return hueControlNumber;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + redOffset;
                        case LightroomHslPanelState.ColorRedOpen:
                            return hueControlNumber;
                    }
                    // Each color and property follows the same pattern; e.g. ColorGreenSaturation
                    // is base + 8 + 3 = base + 11 in HslAllOpen, base + 3 in HslSaturationOpen,
                    // base + 9 + 1 = base + 10 in ColorAllOpen and base + 1 in ColorGreenOpen.
                    break;
                case LightroomSlider.ColorOrangeHue:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + hueOffset + 1;
                        case LightroomHslPanelState.HslHueOpen:
                            return hueControlNumber + 1;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + orangeOffset;
                        case LightroomHslPanelState.ColorOrangeOpen:
                            return hueControlNumber;
                    }
                    break;
                case LightroomSlider.ColorYellowHue:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + hueOffset + 2;
                        case LightroomHslPanelState.HslHueOpen:
                            return hueControlNumber + 2;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + yellowOffset;
                        case LightroomHslPanelState.ColorYellowOpen:
                            return hueControlNumber;
                    }
                    break;
                case LightroomSlider.ColorGreenHue:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + hueOffset + 3;
                        case LightroomHslPanelState.HslHueOpen:
                            return hueControlNumber + 3;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + greenOffset;
                        case LightroomHslPanelState.ColorGreenOpen:
                            return hueControlNumber;
                    }
                    break;
                case LightroomSlider.ColorAquaHue:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + hueOffset + 4;
                        case LightroomHslPanelState.HslHueOpen:
                            return hueControlNumber + 4;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + aquaOffset;
                        case LightroomHslPanelState.ColorAquaOpen:
                            return hueControlNumber;
                    }
                    break;
                case LightroomSlider.ColorBlueHue:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + hueOffset + 5;
                        case LightroomHslPanelState.HslHueOpen:
                            return hueControlNumber + 5;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + blueOffset;
                        case LightroomHslPanelState.ColorBlueOpen:
                            return hueControlNumber;
                    }
                    break;
                case LightroomSlider.ColorPurpleHue:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + hueOffset + 6;
                        case LightroomHslPanelState.HslHueOpen:
                            return hueControlNumber + 6;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + purpleOffset;
                        case LightroomHslPanelState.ColorPurpleOpen:
                            return hueControlNumber;
                    }
                    break;
                case LightroomSlider.ColorMagentaHue:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + hueOffset + 7;
                        case LightroomHslPanelState.HslHueOpen:
                            return hueControlNumber + 7;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + magentaOffset;
                        case LightroomHslPanelState.ColorMagentaOpen:
                            return hueControlNumber;
                    }
                    break;
                case LightroomSlider.ColorRedSaturation:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + saturationOffset;
                        case LightroomHslPanelState.HslSaturationOpen:
                            return hueControlNumber;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + redOffset + 1;
                        case LightroomHslPanelState.ColorRedOpen:
                            return hueControlNumber + 1;
                    }
                    break;
                case LightroomSlider.ColorOrangeSaturation:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + saturationOffset + 1;
                        case LightroomHslPanelState.HslSaturationOpen:
                            return hueControlNumber + 1;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + orangeOffset + 1;
                        case LightroomHslPanelState.ColorOrangeOpen:
                            return hueControlNumber + 1;
                    }
                    break;
                case LightroomSlider.ColorYellowSaturation:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + saturationOffset + 2;
                        case LightroomHslPanelState.HslSaturationOpen:
                            return hueControlNumber + 2;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + yellowOffset + 1;
                        case LightroomHslPanelState.ColorYellowOpen:
                            return hueControlNumber + 1;
                    }
                    break;
                case LightroomSlider.ColorGreenSaturation:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + saturationOffset + 3;
                        case LightroomHslPanelState.HslSaturationOpen:
                            return hueControlNumber + 3;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + greenOffset + 1;
                        case LightroomHslPanelState.ColorGreenOpen:
                            return hueControlNumber + 1;
                    }
                    break;
                case LightroomSlider.ColorAquaSaturation:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + saturationOffset + 4;
                        case LightroomHslPanelState.HslSaturationOpen:
                            return hueControlNumber + 4;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + aquaOffset + 1;
                        case LightroomHslPanelState.ColorAquaOpen:
                            return hueControlNumber + 1;
                    }
                    break;
                case LightroomSlider.ColorBlueSaturation:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + saturationOffset + 5;
                        case LightroomHslPanelState.HslSaturationOpen:
                            return hueControlNumber + 5;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + blueOffset + 1;
                        case LightroomHslPanelState.ColorBlueOpen:
                            return hueControlNumber + 1;
                    }
                    break;
                case LightroomSlider.ColorPurpleSaturation:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + saturationOffset + 6;
                        case LightroomHslPanelState.HslSaturationOpen:
                            return hueControlNumber + 6;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + purpleOffset + 1;
                        case LightroomHslPanelState.ColorPurpleOpen:
                            return hueControlNumber + 1;
                    }
                    break;
                case LightroomSlider.ColorMagentaSaturation:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + saturationOffset + 7;
                        case LightroomHslPanelState.HslSaturationOpen:
                            return hueControlNumber + 7;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + magentaOffset + 1;
                        case LightroomHslPanelState.ColorMagentaOpen:
                            return hueControlNumber + 1;
                    }
                    break;
                case LightroomSlider.ColorRedLuminosity:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + luminosityOffset;
                        case LightroomHslPanelState.HslLuminosityOpen:
                            return hueControlNumber;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + redOffset + 2;
                        case LightroomHslPanelState.ColorRedOpen:
                            return hueControlNumber + 2;
                    }
                    break;
                case LightroomSlider.ColorOrangeLuminosity:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + luminosityOffset + 1;
                        case LightroomHslPanelState.HslLuminosityOpen:
                            return hueControlNumber + 1;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + orangeOffset + 2;
                        case LightroomHslPanelState.ColorOrangeOpen:
                            return hueControlNumber + 2;
                    }
                    break;
                case LightroomSlider.ColorYellowLuminosity:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + luminosityOffset + 2;
                        case LightroomHslPanelState.HslLuminosityOpen:
                            return hueControlNumber + 2;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + yellowOffset + 2;
                        case LightroomHslPanelState.ColorYellowOpen:
                            return hueControlNumber + 2;
                    }
                    break;
                case LightroomSlider.ColorGreenLuminosity:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + luminosityOffset + 3;
                        case LightroomHslPanelState.HslLuminosityOpen:
                            return hueControlNumber + 3;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + greenOffset + 2;
                        case LightroomHslPanelState.ColorGreenOpen:
                            return hueControlNumber + 2;
                    }
                    break;
                case LightroomSlider.ColorAquaLuminosity:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + luminosityOffset + 4;
                        case LightroomHslPanelState.HslLuminosityOpen:
                            return hueControlNumber + 4;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + aquaOffset + 2;
                        case LightroomHslPanelState.ColorAquaOpen:
                            return hueControlNumber + 2;
                    }
                    break;
                case LightroomSlider.ColorBlueLuminosity:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + luminosityOffset + 5;
                        case LightroomHslPanelState.HslLuminosityOpen:
                            return hueControlNumber + 5;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + blueOffset + 2;
                        case LightroomHslPanelState.ColorBlueOpen:
                            return hueControlNumber + 2;
                    }
                    break;
                case LightroomSlider.ColorPurpleLuminosity:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + luminosityOffset + 6;
                        case LightroomHslPanelState.HslLuminosityOpen:
                            return hueControlNumber + 6;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + purpleOffset + 2;
                        case LightroomHslPanelState.ColorPurpleOpen:
                            return hueControlNumber + 2;
                    }
                    break;
                case LightroomSlider.ColorMagentaLuminosity:
                    switch (state)
                    {
                        case LightroomHslPanelState.HslAllOpen:
                            return hueControlNumber + luminosityOffset + 7;
                        case LightroomHslPanelState.HslLuminosityOpen:
                            return hueControlNumber + 7;
                        case LightroomHslPanelState.ColorAllOpen:
                            return hueControlNumber + magentaOffset + 2;
                        case LightroomHslPanelState.ColorMagentaOpen:
                            return hueControlNumber + 2;
                    }
                    break;
                default:
                    break;
            }

            // Reached for sliders that are not HSL sliders and for views that don't show the
            // requested slider, such as ColorRedHue with HslSaturationOpen.
            return int.MinValue;
        }

        /// <summary>
        /// True for exactly the 24 hue, saturation and luminosity sliders of the eight colors.
        /// </summary>
        private bool IsHslSlider(LightroomSlider slider)
        {
            switch (slider)
            {
                case LightroomSlider.ColorRedHue:
                case LightroomSlider.ColorRedSaturation:
                case LightroomSlider.ColorRedLuminosity:
                case LightroomSlider.ColorOrangeHue:
                case LightroomSlider.ColorOrangeSaturation:
                case LightroomSlider.ColorOrangeLuminosity:
                case LightroomSlider.ColorYellowHue:
                case LightroomSlider.ColorYellowSaturation:
                case LightroomSlider.ColorYellowLuminosity:
                case LightroomSlider.ColorGreenHue:
                case LightroomSlider.ColorGreenSaturation:
                case LightroomSlider.ColorGreenLuminosity:
                case LightroomSlider.ColorAquaHue:
                case LightroomSlider.ColorAquaSaturation:
                case LightroomSlider.ColorAquaLuminosity:
                case LightroomSlider.ColorBlueHue:
                case LightroomSlider.ColorBlueSaturation:
                case LightroomSlider.ColorBlueLuminosity:
                case LightroomSlider.ColorPurpleHue:
                case LightroomSlider.ColorPurpleSaturation:
                case LightroomSlider.ColorPurpleLuminosity:
                case LightroomSlider.ColorMagentaHue:
                case LightroomSlider.ColorMagentaSaturation:
                case LightroomSlider.ColorMagentaLuminosity:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True for exactly the eight B&amp;W luminosity sliders.
        /// </summary>
        private bool IsBlackAndWhiteLuminositySlider(LightroomSlider slider)
        {
            switch (slider)
            {
                case LightroomSlider.BlackWhiteRedLuminosity:
                case LightroomSlider.BlackWhiteOrangeLuminosity:
                case LightroomSlider.BlackWhiteYellowLuminosity:
                case LightroomSlider.BlackWhiteGreenLuminosity:
                case LightroomSlider.BlackWhiteAquaLuminosity:
                case LightroomSlider.BlackWhiteBlueLuminosity:
                case LightroomSlider.BlackWhitePurpleLuminosity:
                case LightroomSlider.BlackWhiteMagentaLuminosity:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gives the shift for controls placed after the slider block; only offset number 1 is
        /// defined, and any other offset number, or a state not listed, gives 0.
        /// </summary>
        private int GetOffset(LightroomHslPanelState state, int offsetNumber)
        {
            // Each shift equals the number of sliders GetHslSliderNumber lays out for that view:
            // 24 when all three HSL properties or all eight colors show, 8 for one HSL property or
            // the eight B&W sliders, and 3 for a single color.
            if (offsetNumber == 1)
            {
                switch (state)
                {
                    case LightroomHslPanelState.HslAllOpen:
                        return 24;
                    case LightroomHslPanelState.HslHueOpen:
                    case LightroomHslPanelState.HslSaturationOpen:
                    case LightroomHslPanelState.HslLuminosityOpen:
                        return 8;
                    case LightroomHslPanelState.ColorAllOpen:
                        return 24;
                    case LightroomHslPanelState.ColorRedOpen:
                    case LightroomHslPanelState.ColorOrangeOpen:
                    case LightroomHslPanelState.ColorYellowOpen:
                    case LightroomHslPanelState.ColorGreenOpen:
                    case LightroomHslPanelState.ColorAquaOpen:
                    case LightroomHslPanelState.ColorBlueOpen:
                    case LightroomHslPanelState.ColorPurpleOpen:
                    case LightroomHslPanelState.ColorMagentaOpen:
                        return 3;
                    case LightroomHslPanelState.BlackAndWhiteOpen:
                        return 8;
                }
            }

            // A zero shift leaves the map's ControlNumber as it is.
            return 0;
        }

        /// <summary>
        /// Infers which view of the HSL / Color / B&amp;W panel is open from how many AfxWnd100u
        /// windows sit under the 313th window of that class, then reads a label to tell apart views
        /// that give the same count. A count or label not listed keeps the fallback state.
        /// </summary>
        private LightroomHslPanelState GetHslPanelState()
        {
            /* 3|341b706|0000000000500a36|001405a0 AfxWnd100u 'HSL / Color / B&W'
             * 4|341b706|0000000000500a36|001405a2 AfxWnd100u 'HSL / Color / B&W'
             * 
             * 834|1405a0|0101002800230024|001405a8 AfxWnd100u 'Hue': 'Hue'
             * 844|1405a2|0101002800230024|001405a8 AfxWnd100u 'Saturation': 'Saturation'
             * 854|1405a4|0101002800230024|001405a8 AfxWnd100u 'Luminance': 'Luminance'
             * 834|1405a6|0101002800340024|001405a8 AfxWnd100u 'Red': 'Red'
             * 844|1405a8|0101002800340024|001405a8 AfxWnd100u 'Orange': 'Orange'
             * 854|1405aa|0101002800340024|001405a8 AfxWnd100u 'Yellow': 'Yellow'
             * 864|1405ac|0101002800340024|001405a8 AfxWnd100u 'Green': 'Green'
             * 874|1405ae|0101002800340024|001405a8 AfxWnd100u 'Aqua': 'Aqua'
             * 884|1405b0|0101002800340024|001405a8 AfxWnd100u 'Blue': 'Blue'
             * 894|1405b2|0101002800340024|001405a8 AfxWnd100u 'Purple': 'Purple'
             * 904|1405b4|0101002800340024|001405a8 AfxWnd100u 'Magenta': 'Magenta'
             * 914|1405b6|0101002e00460018|001405a8 AfxWnd100u 'Convert to Grayscale'
             * 914|1405b8|0101003800460024|001405a8 AfxWnd100u 'Black & White Mix'
             * 
             * 
             * 
             * 3|e01a50|0000000000b21642|00100800 AfxWnd100u 'HSL / Color / B&W'
             * 4|2b06f8|0000000000130cb8|00100802 AfxWnd100u 'HSL / Color / B&W'
             * 
             * 454|100800|0101172400210034|0010080c AfxWnd100u 'Hue': 'Hue'
             * 464|100802|0101172400210034|0010080c AfxWnd100u 'Saturation': 'Saturation'
             * 474|100804|0101172400210034|0010080c AfxWnd100u 'Luminance': 'Luminance'
             * 454|100806|0101172800300024|0010080c AfxWnd100u 'Red': 'Red'
             * 464|100808|0101172800300024|0010080c AfxWnd100u 'Orange': 'Orange'
             * 474|10080a|0101172800300024|0010080c AfxWnd100u 'Yellow': 'Yellow'
             * 484|10080c|0101172800300024|0010080c AfxWnd100u 'Green': 'Green'
             * 494|10080e|0101172800300024|0010080c AfxWnd100u 'Aqua': 'Aqua'
             * 504|100810|0101172800300024|0010080c AfxWnd100u 'Blue': 'Blue'
             * 514|100812|0101172800300024|0010080c AfxWnd100u 'Purple': 'Purple'
             * 524|100814|0101172800300024|0010080c AfxWnd100u 'Magenta': 'Magenta'
             * 534|100816|01011b2800300024|0010080c AfxWnd100u 'Convert to Grayscale'
             * 534|100818|0101172800360024|0010080c AfxWnd100u 'Black & White Mix'
             * 
             */

            LightroomHslPanelState ret = _currentHslPanelState;

            //The following is a little magical as the control numbers are stable but they appear to be different if the Hsl / Color / B&W panel is open or closed.
            //When the panel is open there are 400 controls but when closed there are 375 controls.
            //The result of this is that if the Hsl / Color / B&W is open then control 341 (where we're trying to look) is actually window handle 375.
            //So we use the window handle to figure out where we are, rather than the control number, because the window handles are the same at this location no matter where the panel is open or closed.
            //At least it seems that way :)  The number of windows isn't exactly the same (1512 vs 1513), but it's close enough.  I don't know what else IS different that might matter.

            int count = CountWindows("AfxWnd100u", 313);
            // Known counts are 375, 378, 380, 400 and 410; any other count returns the value held
            // in _currentHslPanelState.
            switch (count)
            {
                // all closed
                case 375:
                    // With the count at 375, the label in Static 331 names the single open color;
                    // the accepted strings are the color names in several interface languages.
                    switch (GetControlText("Static", 331))
                    {
                        case "Red":
                        case "Rot":
                        case "Rouge":
                        case "Rood":
                        case "Rosso":
                        case "Vermelho":
                        case "Rojo":
                        case "Röd":
                            ret = LightroomHslPanelState.ColorRedOpen;
                            break;
                        case "Orange":
                        case "Oranje":
                        case "Arancione":
                        case "Laranja":
                        case "Naranja":
                            ret = LightroomHslPanelState.ColorOrangeOpen;
                            break;
                        case "Yellow":
                        case "Gelb":
                        case "Jaune":
                        case "Geel":
                        case "Giallo":
                        case "Amarelo":
                        case "Amarillo":
                        case "Gul":
                            ret = LightroomHslPanelState.ColorYellowOpen;
                            break;
                        case "Green":
                        case "Grün":
                        case "Vert":
                        case "Groen":
                        case "Verde":
                        case "Grön":
                            ret = LightroomHslPanelState.ColorGreenOpen;
                            break;
                        case "Aqua":
                        case "Aquamarin":
                        case "Bleu vert":
                        case "Acquamarina":
                        case "Azul-piscina":
                        case "Aguamarina":
                        case "Turkos":
                            ret = LightroomHslPanelState.ColorAquaOpen;
                            break;
                        case "Blue":
                        case "Blau":
                        case "Bleu":
                        case "Blauw":
                        case "Blu":
                        case "Azul":
                        case "Blå":
                            ret = LightroomHslPanelState.ColorBlueOpen;
                            break;
                        case "Purple":
                        case "Lila":
                        case "Pourpre":
                        case "Paars":
                        case "Viola":
                            ret = LightroomHslPanelState.ColorPurpleOpen;
                            break;
                        case "Magenta":
                            ret = LightroomHslPanelState.ColorMagentaOpen;
                            break;
                        default:
                            break;
                    }
                    break;
                // With the count at 380, the label in Static 334 names the single HSL property
                // shown, again matched across several interface languages.
                case 380:
                    switch (GetControlText("Static", 334))
                    {
                        case "Hue":
                        case "Farbton":
                        case "Teinte":
                        case "Kleurtoon":
                        case "Tonalità":
                        case "Matiz":
                        case "Tono":
                        case "Nyans":
                            ret = LightroomHslPanelState.HslHueOpen;
                            break;
                        case "Saturation":
                        case "Sättigung":
                        case "Verzadiging":
                        case "Saturazione":
                        case "Saturaçao":
                        case "Saturación":
                        case "Mättnad":
                            ret = LightroomHslPanelState.HslSaturationOpen;
                            break;
                        case "Luminance":
                        case "Luminanz":
                        case "Luminantie":
                        case "Luminanza":
                        case "Luminância":
                        case "Luminancia":
                        case "Luminans":
                            ret = LightroomHslPanelState.HslLuminosityOpen;
                            break;
                        default:
                            break;
                    }
                    break;
                // A count of 378 alone is enough to pick the B&W view; no label is read.
                case 378:
                    ret = LightroomHslPanelState.BlackAndWhiteOpen;
                    break;

                // all open
                case 400:
                    // Counts of 400 and 410 alone pick the views that show all sliders, HSL and
                    // Color respectively.
                    ret = LightroomHslPanelState.HslAllOpen;
                    break;
                case 410:
                    ret = LightroomHslPanelState.ColorAllOpen;
                    break;

                default:
                    break;
            }

            // An unrecognized label in the 375 or 380 case also leaves the fallback value in
            // place.
            return ret;
        }

        /// <summary>
        /// Throws ModuleException unless the visible module passes the flag test; it refreshes the
        /// handle table once if no module is visible.
        /// </summary>
        private void EnforceModule(LightroomModule module)
        {
            LightroomModule currentModule = GetCurrentModule();

            // Passes when every flag set in currentModule is also set in module, e.g. module
            // Develop with currentModule Develop gives Develop & Develop == Develop; a different
            // current module fails unless its flags are contained in module.
            if ((module & currentModule) != currentModule)
                throw new ModuleException(string.Format("This function is only available in the {0} module", module.ToString()));
        }

        /// <summary>
        /// Tests fixed AfxWnd100u windows in this order and returns the module of the first one
        /// visible, so the order decides which module wins if several of them are visible at once.
        /// </summary>
        private LightroomModule GetCurrentModuleInternal()
        {
            // Refreshing is turned off here so a missing window simply reads as not visible;
            // GetCurrentModule decides whether to refresh.
            if (IsWindowVisible("AfxWnd100u", 341, false))
            {
                return LightroomModule.Grid;
            }
            else if (IsWindowVisible("AfxWnd100u", 345, false))
            {
                return LightroomModule.Loupe;
            }
            else if (IsWindowVisible("AfxWnd100u", 722, false))
            {
                return LightroomModule.Develop;
            }
            else if (IsWindowVisible("AfxWnd100u", 203, false))
            {
                return LightroomModule.Book;
            }
            else if (IsWindowVisible("AfxWnd100u", 209, false))
            {
                return LightroomModule.Slideshow;
            }
            else if (IsWindowVisible("AfxWnd100u", 186, false))
            {
                return LightroomModule.Print;
            }
            else
            {
                return LightroomModule.None;
            }
        }

        /// <summary>
        /// Looks up the map entry for the slider under the current process version and file type;
        /// both reads send window messages and may throw ModuleException while _controlMapLock is
        /// held.
        /// </summary>
        private ControlMapEntry GetControlMapEntry(LightroomSlider slider)
        {
            ControlMapEntry entry;

            lock (_controlMapLock)
            {
                // A missing slider, process or file type key throws KeyNotFoundException.
                entry = _controlDictionary[slider][GetCurrentProcess()][GetCurrentFileType()];
            }
            
            return entry;
        }

        /// <summary>
        /// Loads ControlMap.xml from the folder of the executing assembly and builds the
        /// three-level dictionary from its slider mappings; a missing or malformed file throws from
        /// the constructor.
        /// </summary>
        private void ReadControlMap()
        {
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            dir = Path.Combine(dir, "ControlMap.xml");

            lock (_controlMapLock)
            {
                // The whole load and rebuild run inside _controlMapLock, so no look-up sees a
                // half-built dictionary.
                using (TextReader reader = new StreamReader(dir))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ControlMap));
                    _controlMap = (ControlMap)serializer.Deserialize(reader);
                    reader.Close();
                }

                // The dictionary is replaced rather than added to, so entries from any earlier
                // load do not carry over.
                _controlDictionary = new Dictionary<LightroomSlider, Dictionary<LightroomProcess, Dictionary<LightroomFileType, ControlMapEntry>>>();

                // Each element of Sliders is cast to SliderMapping by the foreach, and the
                // intermediate levels are created the first time a slider or process appears.
                foreach (SliderMapping mapping in _controlMap.Sliders)
                {
                    if (!_controlDictionary.ContainsKey(mapping.Slider))
                    {
                        _controlDictionary.Add(mapping.Slider, new Dictionary<LightroomProcess, Dictionary<LightroomFileType, ControlMapEntry>>());
                    }
                    if (!_controlDictionary[mapping.Slider].ContainsKey(mapping.Process))
                    {
                        _controlDictionary[mapping.Slider].Add(mapping.Process, new Dictionary<LightroomFileType, ControlMapEntry>());
                    }
                    // When two mappings share the same slider, process and file type, the first
                    // one in the file is kept and later ones are ignored.
                    if (!(_controlDictionary[mapping.Slider][mapping.Process].ContainsKey(mapping.FileType)))
                    {
                        _controlDictionary[mapping.Slider][mapping.Process].Add(mapping.FileType, mapping);
                    }
                }
            }
        }
    }
}
