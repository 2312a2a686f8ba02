// Stand-in for the framework's tooltip data: one panel of a tooltip description, as read from XML.
namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;

	public class GuiPanelFeatureDescription
	{
		[XmlAttribute("Prefab")]
		public string Prefab { get; set; }

		[XmlAttribute("HideInCompactMode")]
		public bool HideInCompactMode { get; set; }

		[XmlAttribute("DoNotHandleCompactMode")]
		public bool DoNotHandleCompactMode { get; set; }

		[XmlAttribute("ShowImage")]
		public bool ShowImage { get; set; } = true;

		[XmlElement("PropertyFilter")]
		public PropertyFilter[] PropertyFilters { get; set; }

		public class PropertyFilter
		{
			[XmlIgnore]
			public StaticString PropertyName { get; set; }

			[XmlAttribute("PropertyName")]
			public string XmlSerializablePropertyName
			{
				get
				{
					return (object)this.PropertyName == null ? null : this.PropertyName.ToString();
				}
				set
				{
					this.PropertyName = value == null ? null : new StaticString(value);
				}
			}
		}
	}
}
