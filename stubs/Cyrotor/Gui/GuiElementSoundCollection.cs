// Stand-in for the framework's GUI data: the sound events by tag of a GUI element, as read from XML.
namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;

	public class GuiElementSoundCollection
	{
		[XmlElement("Sound")]
		public SoundDefinition[] SoundDefinitions { get; set; } = new SoundDefinition[0];

		public SoundDefinition this[StaticString tag]
		{
			get
			{
				if (this.SoundDefinitions == null || tag == null)
				{
					return null;
				}

				foreach (SoundDefinition definition in this.SoundDefinitions)
				{
					if (definition != null && definition.Tag == tag.ToString())
					{
						return definition;
					}
				}

				return null;
			}
		}

		public class SoundDefinition
		{
			[XmlAttribute("Tag")]
			public string Tag { get; set; }

			[XmlAttribute("EventName")]
			public string EventName { get; set; }

			[XmlAttribute("IsMusic")]
			public bool IsMusic { get; set; }
		}
	}
}
