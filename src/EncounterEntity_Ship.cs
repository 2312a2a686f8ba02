/*
 * Ship-level entity that adds SameShip or OtherShip after the flotilla and group tags, by
 * comparing ShipEncounterGUID with a ship reference.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Simulation;


	public class EncounterEntity_Ship : EncounterEntity_Flotilla, IEncounterEntityShip, IEncounterEntityFlotilla, IEncounterEntityGroup
	{
		public EncounterEntity_Ship(GameEntityGUID encounterEntityGUID, IEncounterEntity parent)
			: base(encounterEntityGUID, parent)
		{

		}

		public GameEntityGUID ShipEncounterGUID
		{
			get;
			protected set;
		}

		public override EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
		{
			EncounterEntityTags result = base.GetEntityTags(referenceEntity);

			// Module entities also implement IEncounterEntityShip, so a module of this ship
			// compared by ship GUID can get SameShip.
			if (referenceEntity != null && referenceEntity is IEncounterEntityShip)
			{
				IEncounterEntityShip referenceEntityShip = referenceEntity as IEncounterEntityShip;
				if (referenceEntityShip.ShipEncounterGUID == this.ShipEncounterGUID)
				{
					result |= EncounterEntityTags.SameShip;
				}
				else
				{
					result |= EncounterEntityTags.OtherShip;
				}
			}

			return result;
		}
	}
