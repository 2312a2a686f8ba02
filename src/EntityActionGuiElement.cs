using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of an entity action, with the politics it is associated with.
/// </summary>
public class EntityActionGuiElement : ExtendedGuiElement
{
	[XmlIgnore]
	public StaticString AssociatedPoliticsName { get; set; }

	[XmlAttribute("AssociatedPoliticsName")]
	public string XmlSerializableAssociatedPoliticsName
	{
		get
		{
			return (string)this.AssociatedPoliticsName;
		}

		set
		{
			this.AssociatedPoliticsName = value;
		}
	}
}
