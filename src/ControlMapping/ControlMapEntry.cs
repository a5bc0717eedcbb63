using System.Xml.Serialization;

namespace PaddyDotNet.ControlMapping
{
	/// <summary>
	/// These XmlInclude attributes let a ControlMapEntry hold SliderMapping or ButtonMapping items
	/// when serialized.
	/// </summary>
	[XmlType("ControlMapping")]
	[XmlInclude(typeof(SliderMapping))]
    [XmlInclude(typeof(ButtonMapping))]
	public class ControlMapEntry
	{
		[XmlAttribute("Name")]
		public string Name { get; set; }

		/// <summary>
		/// Stored as an XML attribute, so the value must match a LightroomProcess member name.
		/// </summary>
		[XmlAttribute("Process")]
		public LightroomProcess Process { get; set; }

		[XmlAttribute("FileType")]
		public LightroomFileType FileType { get; set; }

		[XmlAttribute("RequiredModule")]
		public LightroomModule RequiredModule { get; set; }

		/// <summary>
		/// The number of controls to after the found control to jump to the target control.
		/// </summary>
		[XmlAttribute("ControlAfterOffset")]
		public int ControlAfterOffset { get; set; }

		[XmlAttribute("ControlClass")]
		public string ControlClass { get; set; }

		[XmlAttribute("ControlNumber")]
		public int ControlNumber { get; set; }
	}
}
