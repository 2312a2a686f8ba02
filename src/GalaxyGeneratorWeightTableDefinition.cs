using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Datatable description of a weight table of the galaxy generator: tags and how likely each is
/// to be drawn.
/// </summary>
public class GalaxyGeneratorWeightTableDefinition : DatatableElement
{
	public GalaxyGeneratorWeightTableDefinition()
	{
		this.Entries = new List<GalaxyGeneratorWeightTableDefinition.Entry>();
	}

	[XmlElement("Entry")]
	public List<GalaxyGeneratorWeightTableDefinition.Entry> Entries { get; set; }

	public class Entry
	{
		[XmlAttribute("Tag")]
		public string XmlSerializableTag { get; set; }

		[XmlIgnore]
		public StaticString Tag
		{
			get
			{
				return this.XmlSerializableTag;
			}
		}

		[XmlAttribute("Weight")]
		public float Weight { get; set; }
	}
}
