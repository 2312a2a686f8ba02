/*
 * Filter that requires a specific BattleActionEntityRole before applying the base type, tag and
 * prerequisite test.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;

public class EncounterEntityFilterDefinition_BattleActionRole : EncounterEntityFilterDefinition
	{
		public EncounterEntityFilterDefinition_BattleActionRole()
		{
		}

		/// <summary>
		/// Determines the wanted entity role.
		/// </summary>
		[XmlAttribute("EntityRole")]
		public BattleActionEntityRole EntityRole
		{
			get;
			set;
		}

		public bool IsEntityValid(BattleActionEntityRole entityRole, EncounterEntityType entityType, EncounterEntityTags entityTags, PrerequisiteContext context)
		{
			// Any role difference rejects the entity before the base checks run. Callers that use
			// the three-argument IsEntityValid skip the role check entirely.
			if (EntityRole.CompareTo(entityRole) != 0)
			{
				return false;
			}

			return IsEntityValid(entityType, entityTags, context);
		}
	}
