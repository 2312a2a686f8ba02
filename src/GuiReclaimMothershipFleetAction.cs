/// <summary>
/// The reclaim-mothership fleet action as its tooltip shows it, either under way or not yet started.
/// </summary>
public class GuiReclaimMothershipFleetAction : GuiEntityAction
{
	public GuiReclaimMothershipFleetAction(EntityActionDefinition definition, bool isOngoing) : base(definition, GuiEntityAction.ActionCategory.CategoryFleetAction)
	{
		this.IsOngoing = isOngoing;
	}

	public bool IsOngoing { get; private set; }
}
