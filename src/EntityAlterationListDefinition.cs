using System.Xml.Serialization;

/// <summary>
/// The alterations an action makes on a group of entities (e.g. the fleets of an empire action).
/// </summary>
public class EntityAlterationListDefinition
{
	[XmlElement(Type = typeof(SimulationEntityAlterationDefinition), ElementName = "SimulationEntityAlteration")]
	public EntityAlterationDefinition[] AlterationDefinitions { get; set; }
}
