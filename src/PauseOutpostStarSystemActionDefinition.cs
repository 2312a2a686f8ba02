/*
 * Defines an action over time that a colonized star system starts without any context. The context
 * builder only logs an error, and BuildEntityAction requires the initiator to be a
 * ColonizedStarSystem.
 */
using System.Xml.Serialization;

/// <summary>
/// Pauses the colonization of an outpost for as long as the action lasts.
/// </summary>
[XmlRoot("PauseOutpostStarSystemAction")]
[XmlType("PauseOutpostStarSystemAction")]
public class PauseOutpostStarSystemActionDefinition : StarSystemActionDefinition
{
	public override bool IsContextNeeded
	{
		get { return false; }
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get { return false; }
	}

	public override bool ActionOverTime
	{
		get { return true; }
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// Returns null after logging, so callers cannot rely on a context for this action.
		Game.LogError("{0} cannot build a context as it does not use one.", this.GetType());
		return null;
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		// Any other initiator, including null, gets a warning and no action.
		ColonizedStarSystem colonizedStarSystem = initiator as ColonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a ColonizedStarSystem.");
			return null;
		}

		return new PauseOutpostStarsystemAction(entityActionID, this, colonizedStarSystem);
	}
}
