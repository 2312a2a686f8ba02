using System.Collections;

/// <summary>
/// The battle view of one section of a ship; it has its own alterations, so a section can be
/// destroyed before its ship.
/// </summary>
public class GalaxyEncounterShipSection : GalaxyEncounterEntity
{
	private EncounterShipSection encounterShipSection;

	private GalaxyEncounterShip galaxyEncounterShip;

	public override EncounterEntity EncounterEntity
	{
		get
		{
			return this.encounterShipSection;
		}
	}

	public override IEncounterEntity Parent
	{
		get
		{
			return this.galaxyEncounterShip;
		}
	}

	public IEnumerator Ignite(EncounterShipSection encounterShipSection, GalaxyEncounterShip galaxyEncounterShip, IGalaxyEncounterEntityRepository entityRepository)
	{
		this.EncounterEntityGUID = encounterShipSection.EncounterEntityGUID;
		this.encounterShipSection = encounterShipSection;
		this.galaxyEncounterShip = galaxyEncounterShip;
		this.myTransform = this.transform;
		yield return this.BuildAlterationController();
	}

	public override void Release()
	{
		base.Release();
		this.encounterShipSection = null;
		this.galaxyEncounterShip = null;
	}
}
