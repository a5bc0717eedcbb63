using System;
using PaddyDotNet.ControlMapping;

namespace PaddyDotNet 
{
    public class LightroomSliderValue
    {
        /// <summary>
        /// The entry that was used to locate the control.
        /// </summary>
        public ControlMapEntry Entry { get; set; }
        public Double LiteralValue { get; set; }
        public Double Percent { get; set; }
        public Byte Byte { get; set; }

        // Whether or not a control was found with the control mapping.
        public bool ControlFound { get; set; }
    }
}
