using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of a damage type: the properties its modifiers act on, and whether they apply to the
/// other side.
/// </summary>
public class DamageDataGuiElement : ExtendedGuiElement
{
	[XmlElement("DamageModifier")]
	public DamageDataGuiElement.DamageModifier[] DamageModifiers { get; set; }

	[XmlAttribute]
	public bool InverseApplicationScope { get; set; }

	public class DamageModifier
	{
		[XmlIgnore]
		public StaticString PropertyName { get; set; }

		[XmlAttribute("PropertyName")]
		public string XmlSerializablePropertyName
		{
			get
			{
				return (string)this.PropertyName;
			}

			set
			{
				this.PropertyName = value;
			}
		}
	}
}
