using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Picks entities around an action's initiator (itself, what orbits it, what is docked) and the
/// prerequisites each of them must meet.
/// </summary>
public class EntityFilterDefinition
{
	public EntityFilterDefinition()
	{
		this.Location = EntityLocationType.Self;
	}

	[XmlAttribute("Location")]
	public EntityLocationType Location { get; set; }

	/// <summary>
	/// Name of the entity class to keep (e.g. "Fleet"); all entities when empty.
	/// </summary>
	[XmlAttribute("EntityType")]
	public string EntityType { get; set; }

	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	[XmlElement(Type = typeof(SupportPrerequisite), ElementName = "SupportPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	[XmlElement(Type = typeof(SimulationEntityAlterationDefinition), ElementName = "SimulationEntityAlteration")]
	public EntityAlterationDefinition[] AlterationDefinitions { get; set; }

	public bool IsEntityValid(IEntityActionInitiator initiator, IGameEntity gameEntity)
	{
		if (gameEntity == null)
		{
			return false;
		}
		return string.IsNullOrEmpty(this.EntityType) || gameEntity.GetType().Name == this.EntityType;
	}
}
