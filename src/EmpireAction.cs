/// <summary>
/// Entity action whose initiator is an empire, exposed as Empire; the getter returns null for any
/// other initiator.
/// </summary>
public abstract class EmpireAction : EntityAction
{
	public Empire Empire
	{
		get
		{
			return base.Initiator as Empire;
		}
	}

	public EmpireAction(ulong entityActionID, EmpireActionDefinition definition, Empire empire, EntityActionContext context) : base(entityActionID, definition, empire, context)
	{
	}

	protected EmpireAction()
	{
	}
}
