/*
 * Deepest level of the Module, Ship, Flotilla, EncounterEntity chain. Tags accumulate from base to
 * derived, so a module can carry group, flotilla, ship and module relationship tags together.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Simulation;

	public class EncounterEntity_Module : EncounterEntity_Ship, IEncounterEntityModule, IEncounterEntityShip, IEncounterEntityFlotilla, IEncounterEntityGroup
	{
		public EncounterEntity_Module(GameEntityGUID encounterEntityGUID, IEncounterEntity parent)
			: base(encounterEntityGUID, parent)
		{

		}

		public GameEntityGUID ModuleEncounterGUID
		{
			get;
			protected set;
		}

		public override EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
		{
			EncounterEntityTags result = base.GetEntityTags(referenceEntity);

			// Only module references are compared here; a ship reference still receives the ship
			// and flotilla tags from the base calls.
			if (referenceEntity != null && referenceEntity is IEncounterEntityModule)
			{
				IEncounterEntityModule referenceEntityModule = referenceEntity as IEncounterEntityModule;
				if (referenceEntityModule.ModuleEncounterGUID == this.ModuleEncounterGUID)
				{
					result |= EncounterEntityTags.SameModule;
				}
				else
				{
					result |= EncounterEntityTags.OtherModule;
				}
			}

			return result;
		}
	}
