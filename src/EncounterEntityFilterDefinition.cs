/*
 * Filter that accepts an entity when its type matches (Undefined matches any type), its tags
 * include every required tag, and every prerequisite passes against the entity's prerequisite
 * context. The properties map to XML attributes and elements for loading. Clone returns a shallow
 * copy.
 */
using System;
using System.ComponentModel;
using System.Linq;

using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;

	/// <summary>
	/// Encounter entity filter definitions are used to filter encounter entities from BattleActionDefinition, and should be
	/// considered to be immutable.
	/// </summary>
	public class EncounterEntityFilterDefinition : IPrerequisiteProvider, ICloneable
	{
		public EncounterEntityFilterDefinition()
		{
			this.EntityType = EncounterEntityType.Undefined;
			this.EntityTags = EncounterEntityTags.None;
		}

		public EncounterEntityFilterDefinition(EncounterEntityType entityType, EncounterEntityTags entityTags)
		{
			this.EntityType = entityType;
			this.EntityTags = entityTags;
		}

		/// <summary>
		/// Determines the wanted entity type.
		/// </summary>
		[XmlAttribute("EntityType")]
		[DefaultValue(EncounterEntityType.Undefined)]
		public EncounterEntityType EntityType
		{
			get;
			set;
		}

		/// <summary>
		/// Determines the wanted entity tags.
		/// </summary>
		[XmlAttribute("EntityTags")]
		[DefaultValue(EncounterEntityTags.None)]
		public EncounterEntityTags EntityTags
		{
			get;
			set;
		}

		/// <summary>
		/// Determines the prerequisites.
		/// </summary>
		[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
		[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
		public virtual Prerequisite[] Prerequisites
		{
			get;
			private set;
		}

		public object Clone()
		{
			// Shallow copy: the Prerequisites array is shared between the original and the clone.
			return this.MemberwiseClone();
		}

		public virtual bool IsEntityValid(EncounterEntityType entityType, EncounterEntityTags entityTags, PrerequisiteContext context)
		{
			bool result = false;

			// Undefined acts as a wildcard for the entity type.
			if(this.EntityType == EncounterEntityType.Undefined)
			{
				result = true;
			}
			else
			{
				result = (this.EntityType == entityType);
			}

			if (result == false)
			{
				return false;
			}

			// Subset test. Example: required Alive | Other passes for Alive | Other | SameGroup
			// but fails for Alive | Me; requiring None always passes.
			if ((entityTags & this.EntityTags) == this.EntityTags)
			{
				return this.CheckPrerequisites(context);
			}

			return false;
		}

		private bool CheckPrerequisites(PrerequisiteContext context)
		{
			if (this.Prerequisites == null)
			{
				return true;
			}

			// A null context, such as an entity without a simulation object, skips the
			// prerequisites and counts as a pass.
			if (context == null)
			{
				return true;
			}

			// Stops at the first failing prerequisite.
			for (int i = 0; i < this.Prerequisites.Length; i++)
			{
				bool check = this.Prerequisites[i].Check(context);
				if (check == false)
				{
					return false;
				}
			}

			return true;
		}
	}
