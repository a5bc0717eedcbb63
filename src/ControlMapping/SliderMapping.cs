/*
 * Control-map entry for one slider. It holds the LightroomSlider it drives, a value range and a
 * precision, all stored as XML attributes.
 */
using System.Xml;
using System.Xml.Serialization;

namespace PaddyDotNet.ControlMapping
{
    [XmlType("SliderMapping")]
    [XmlInclude(typeof(SliderMapping))]
    public class SliderMapping : ControlMapEntry
    {
        /// <summary>
        /// XmlSerializer writes the slider by enum member name, so renaming a LightroomSlider
        /// member breaks saved maps.
        /// </summary>
        [XmlAttribute("LightroomSlider")]
        public LightroomSlider Slider { get; set; }
        [XmlAttribute("ValueMin")]
        public double ValueMin { get; set; }
        [XmlAttribute("ValueMax")]
        public double ValueMax { get; set; }
        [XmlAttribute("ValuePrecision")]
        public int ValuePrecision { get; set; }
    }
}
