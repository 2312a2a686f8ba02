// Stand-in for the framework's GUI data: the icon paths by size of a GUI element, as read from XML.
namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;

	public class GuiElementIconCollection
	{
		[XmlElement("Icon")]
		public IconDefinition[] IconDefinitions { get; set; } = new IconDefinition[0];

		public string this[StaticString size]
		{
			get
			{
				if (this.IconDefinitions == null || size == null)
				{
					return null;
				}

				foreach (IconDefinition definition in this.IconDefinitions)
				{
					if (definition != null && definition.Size == size)
					{
						return definition.Path;
					}
				}

				return null;
			}
		}

		public class IconDefinition
		{
			[XmlIgnore]
			public StaticString Size { get; set; }

			[XmlAttribute("Size")]
			public string XmlSerializableSize
			{
				get
				{
					return (object)this.Size == null ? null : this.Size.ToString();
				}
				set
				{
					this.Size = value == null ? null : new StaticString(value);
				}
			}

			[XmlAttribute("Path")]
			public string Path { get; set; }
		}
	}
}
