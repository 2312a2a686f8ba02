/// <summary>
/// The battle view of a squadron launched by a ship's module.
/// </summary>
public class GalaxyEncounterModule_Squadron : GalaxyEncounterEntity
{
	public EncounterModule EncounterModule { get; set; }

	public override EncounterEntity EncounterEntity
	{
		get
		{
			return this.EncounterModule;
		}
	}
}
