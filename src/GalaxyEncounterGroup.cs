/// <summary>
/// The battle view of one side of a battle.
/// </summary>
public class GalaxyEncounterGroup : GalaxyEncounterEntity
{
	public EncounterGroup EncounterGroup { get; set; }

	public override EncounterEntity EncounterEntity
	{
		get
		{
			return this.EncounterGroup;
		}
	}
}
