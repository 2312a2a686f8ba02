using System.Xml.Serialization;
using Cyrotor.Unity.Game;

/// <summary>
/// An action an empire takes towards the pirates. It needs no context: its target is always the pirate
/// empire, which the context carries when one is built.
/// </summary>
public abstract class PirateDiplomaticActionDefinition : EmpireActionDefinition
{
	[XmlIgnore]
	public override bool ActionOverTime
	{
		get
		{
			return false;
		}
	}

	[XmlIgnore]
	public override bool IsAbleToFindAvailableContexts
	{
		get
		{
			return false;
		}
	}

	[XmlIgnore]
	public override bool IsContextNeeded
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// parameters[0] is the pirate empire; without it the context holds no entity.
	/// </summary>
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		IGameEntity pirateEmpire = (parameters != null && parameters.Length > 0) ? parameters[0] as IGameEntity : null;
		return (pirateEmpire != null) ? new EntityActionContext_IGameEntity(pirateEmpire) : new EntityActionContext_IGameEntity();
	}
}
