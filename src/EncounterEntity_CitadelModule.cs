/*
 * Adds the module level to citadel tags. Each override calls its base first and then adds its own
 * pair. Example: a module checked against itself yields Me, SameGroup, SameCitadel and
 * SameCitadelModule along with its status tag.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Simulation;

	public class EncounterEntity_CitadelModule : EncounterEntity_Citadel, IEncounterEntityCitadelModule, IEncounterEntityCitadel, IEncounterEntityGroup
	{
		public EncounterEntity_CitadelModule(GameEntityGUID encounterEntityGUID, IEncounterEntity parent)
			: base(encounterEntityGUID, parent)
		{

		}

		public GameEntityGUID CitadelModuleEncounterGUID
		{
			get;
			protected set;
		}

		public override EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
		{
			EncounterEntityTags result = base.GetEntityTags(referenceEntity);

			// A citadel reference that is not a module gets only the citadel and group tags, with
			// no module tag.
			if (referenceEntity != null && referenceEntity is IEncounterEntityCitadelModule)
			{
				IEncounterEntityCitadelModule referenceEntityCitadelModule = referenceEntity as IEncounterEntityCitadelModule;
				if (referenceEntityCitadelModule.CitadelModuleEncounterGUID == this.CitadelModuleEncounterGUID)
				{
					result |= EncounterEntityTags.SameCitadelModule;
				}
				else
				{
					result |= EncounterEntityTags.OtherCitadelModule;
				}
			}

			return result;
		}
	}
