/*
 * Citadel-level entity that adds SameCitadel or OtherCitadel to the base tags by comparing
 * CitadelEncounterGUID with a citadel reference. Derived constructors are expected to set
 * CitadelEncounterGUID.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Simulation;

	public class EncounterEntity_Citadel : EncounterEntity, IEncounterEntityCitadel, IEncounterEntityGroup
	{
		public EncounterEntity_Citadel(GameEntityGUID encounterEntityGUID, IEncounterEntity parent)
			: base(encounterEntityGUID, parent)
		{
		}

		public GameEntityGUID CitadelEncounterGUID
		{
			get;
			protected set;
		}

		public override EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
		{
			EncounterEntityTags result = base.GetEntityTags(referenceEntity);

			// References that do not implement IEncounterEntityCitadel get neither tag. Example: a
			// module whose citadel GUID was copied from this citadel gets SameCitadel.
			if (referenceEntity != null && referenceEntity is IEncounterEntityCitadel)
			{
				IEncounterEntityCitadel referenceEntityCitadel = referenceEntity as IEncounterEntityCitadel;
				if (referenceEntityCitadel.CitadelEncounterGUID == this.CitadelEncounterGUID)
				{
					result |= EncounterEntityTags.SameCitadel;
				}
				else
				{
					result |= EncounterEntityTags.OtherCitadel;
				}
			}

			return result;
		}
	}
