/// <summary>
/// An entity action wrapper that also records whether the action is toggled, fixed at construction.
/// </summary>
public class GuiEntityActionToggle : GuiEntityAction
{
	public GuiEntityActionToggle(EntityActionDefinition entityActionDefinition, GuiEntityAction.ActionCategory category, bool toggled) : base(entityActionDefinition, category)
	{
		this.IsToggled = toggled;
	}

	public bool IsToggled { get; private set; }
}
