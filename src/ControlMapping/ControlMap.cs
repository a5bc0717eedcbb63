/*
 * Root of the XML control map, holding repeated Slider and Button elements as two arrays.
 */
using System.Xml;
using System.Xml.Serialization;

namespace PaddyDotNet.ControlMapping
{
    [XmlRoot("ControlMap")]
    public class ControlMap
    {
        /// <summary>
        /// The XmlElement attribute puts each entry directly under the root, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement("Slider")]
        public SliderMapping[] Sliders { get; set; }
        [XmlElement("Button")]
        public ButtonMapping[] Buttons { get; set; }
    }
}
