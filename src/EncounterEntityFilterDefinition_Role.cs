/*
 * Generic role filter for any struct role type that meets the constraint, such as an enum. It
 * checks the role before the base type, tag and prerequisite test.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor;
	public class EncounterEntityFilterDefinition_Role<T> : EncounterEntityFilterDefinition
		where T : struct, IComparable, IFormattable, IConvertible
	{
		public EncounterEntityFilterDefinition_Role()
		{
		}

		/// <summary>
		/// Determines the wanted entity role.
		/// </summary>
		[XmlAttribute("EntityRole")]
		public T EntityRole
		{
			get;
			set;
		}

		public bool IsEntityValid(T entityRole, EncounterEntityType entityType, EncounterEntityTags entityTags, PrerequisiteContext context)
		{
			// Uses the non-generic IComparable.CompareTo, which boxes entityRole. Any nonzero
			// result rejects the entity, and the three-argument overload skips this check.
			if (EntityRole.CompareTo(entityRole) != 0)
			{
				return false;
			}

			return IsEntityValid(entityType, entityTags, context);
		}
	}
