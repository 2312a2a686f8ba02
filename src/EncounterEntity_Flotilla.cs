/*
 * Flotilla-level entity that adds SameFlotilla or OtherFlotilla to the base tags by comparing
 * FlotillaEncounterGUID with a flotilla reference. Ship and module entities derive from it, so
 * they inherit this check.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Simulation;


	public class EncounterEntity_Flotilla : EncounterEntity, IEncounterEntityFlotilla, IEncounterEntityGroup
	{
		public EncounterEntity_Flotilla(GameEntityGUID encounterEntityGUID, IEncounterEntity parent)
			: base(encounterEntityGUID, parent)
		{
		}

		public GameEntityGUID FlotillaEncounterGUID
		{
			get;
			protected set;
		}

		public override EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
		{
			EncounterEntityTags result = base.GetEntityTags(referenceEntity);

			// References that do not implement IEncounterEntityFlotilla get neither flotilla tag.
			if (referenceEntity != null && referenceEntity is IEncounterEntityFlotilla)
			{
				IEncounterEntityFlotilla referenceEntityFlotilla = referenceEntity as IEncounterEntityFlotilla;
				if (referenceEntityFlotilla.FlotillaEncounterGUID == this.FlotillaEncounterGUID)
				{
					result |= EncounterEntityTags.SameFlotilla;
				}
				else
				{
					result |= EncounterEntityTags.OtherFlotilla;
				}
			}

			return result;
		}
	}
