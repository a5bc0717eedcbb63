/*
 * Marks a control map entry as a button; it adds no fields of its own beyond the base entry.
 */
using System.Xml.Serialization;

namespace PaddyDotNet.ControlMapping
{
	[XmlType("ButtonMapping")]
    [XmlInclude(typeof(ButtonMapping))]
	public class ButtonMapping : ControlMapEntry
	{ 
	}
}
