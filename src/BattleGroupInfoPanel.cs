/// <summary>
/// The panel naming one side of a battle: its leading empire and, for a space battle, its group.
/// </summary>
public class BattleGroupInfoPanel : GuiPanel
{
	public Empire Empire { get; private set; }

	public EncounterGroup EncounterGroup { get; private set; }

	public GroundBattle GroundBattle { get; private set; }

	public void Bind(EncounterGroup encounterGroup)
	{
		this.Unbind();
		this.EncounterGroup = encounterGroup;
		this.Empire = (encounterGroup != null && encounterGroup.Leader != null) ? encounterGroup.Leader.Empire : null;
	}

	public void Bind(GroundBattle groundBattle, Empire empire)
	{
		this.Unbind();
		this.GroundBattle = groundBattle;
		this.Empire = empire;
	}

	public void Unbind()
	{
		this.EncounterGroup = null;
		this.GroundBattle = null;
		this.Empire = null;
	}
}
