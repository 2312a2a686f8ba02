/// <summary>
/// Base for entity actions started by a colonized star system; ColonizedStarSystem returns the
/// initiator cast to that type, or null otherwise.
/// </summary>
public abstract class StarSystemAction : EntityAction
{
	protected ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return base.Initiator as ColonizedStarSystem;
		}
	}

	public StarSystemAction(ulong entityActionID, EntityActionDefinition definition, ColonizedStarSystem colonizedStarSystem, EntityActionContext context)
		: base(entityActionID, definition, colonizedStarSystem, context)
	{
	}

	protected StarSystemAction()
	{
	}
}
