using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;

/// <summary>
/// Buys a resource from the pirates (or gives it to them): the resource, its amount and an optional
/// temporary effect started on the pirate empire.
/// </summary>
[XmlRoot("TransferResourcesPirateDiplomaticAction"), XmlType("TransferResourcesPirateDiplomaticAction")]
public class TransferResourcesPirateDiplomaticActionDefinition : PirateDiplomaticActionDefinition
{
	[XmlIgnore]
	public StaticString ResourceName { get; set; }

	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	[XmlAttribute("Amount")]
	public float Amount { get; set; }

	[XmlAttribute("GiveToPirate")]
	[DefaultValue(false)]
	public bool GiveToPirate { get; set; }

	[XmlElement("TemporaryEffectReference")]
	public XmlNamedReference TemporaryEffectReference { get; set; }

	/// <summary>
	/// Given to the pirates, the amount comes into their treasury; bought, into the empire's. What it costs is the action's costs.
	/// </summary>
	public float GetAmount(Empire empire, PirateEmpire pirateEmpire)
	{
		return this.Amount;
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		Empire empire = initiator as Empire;
		if (empire == null)
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not an Empire");
			return null;
		}
		return new TransferResourcesPirateDiplomaticAction(entityActionID, this, empire);
	}
}
