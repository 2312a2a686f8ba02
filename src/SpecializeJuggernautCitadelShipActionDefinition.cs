/*
 * Citadel variant of the juggernaut specialization definition. It carries a citadel definition
 * name read from XML and builds a SpecializeJuggernautCitadelShipAction, taking every check from
 * the juggernaut base definition.
 */
using Cyrotor;
using System.Xml.Serialization;

[XmlType("SpecializeJuggernautCitadelShipAction")]
[XmlRoot("SpecializeJuggernautCitadelShipAction")]
public class SpecializeJuggernautCitadelShipActionDefinition : SpecializeJuggernautShipActionDefinition
{
	/// <summary>
	/// Filled from the CitadelDefinitionName XML attribute through the string property below.
	/// </summary>
	[XmlIgnore]
	public StaticString CitadelDefinitionName { get; private set; }

	[XmlAttribute("CitadelDefinitionName")]
	public string XmlSerializableCitadelDefinitionName
	{
		get
		{
			return this.CitadelDefinitionName;
		}
		set
		{
			this.CitadelDefinitionName = value;
		}
	}

	/// <summary>
	/// Needs both a garrison context and a Ship initiator. The context is tested first, and either
	/// mismatch yields a warning and null rather than an exception.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		EntityActionContext_Garrison entityActionContext_Garrison = context as EntityActionContext_Garrison;
		if (entityActionContext_Garrison == null)
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_Garrison", new object[0]);
			return null;
		}
		Ship ship = initiator as Ship;
		if (ship == null)
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Ship", new object[0]);
			return null;
		}
		EntityAction entityAction = new SpecializeJuggernautCitadelShipAction(entityActionID, this, ship, entityActionContext_Garrison);
		return entityAction;
	}
}
