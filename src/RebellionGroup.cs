// The game's group showing the rebellion state of a colony or of the whole empire.
public class RebellionGroup : GuiPanel
{
	public AgeTransform RebellionStatusGroup;

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public DepartmentOfTheInterior DepartmentOfTheInterior { get; private set; }

	public void Refresh(ColonizedStarSystem colonizedStarSystem)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.DepartmentOfTheInterior = null;
	}

	public void Refresh(DepartmentOfTheInterior departmentOfTheInterior)
	{
		this.ColonizedStarSystem = null;
		this.DepartmentOfTheInterior = departmentOfTheInterior;
	}
}
