/*
 * Describes an area given by a position, a radius and an entity filter, attached to a parent
 * entity whose group GUID it takes. It does not override GetSimulationObjectToBuildUpon, so its
 * simulation object starts empty and only gains the "ClassEffectArea" default descriptor. Dispose
 * releases the filter and battle action provider references.
 */
using System;
using Cyrotor;
using Cyrotor.Collections;
using UnityEngine;

public class EncounterEffectArea : EncounterEntity
	{
		private static StaticString defaultSimulationClass = "ClassEffectArea";

		public EncounterEffectArea(GameEntityGUID encounterEntityGUID, float radius, EncounterEntityFilterDefinition entityFilter, 
			Vector3 position, EncounterEntity parent, IBattleActionProvider battleActionProvider)
			: base(encounterEntityGUID, parent)
		{
			// parent must be non-null here even though the base constructor accepts it as a plain
			// reference.
			this.GroupEncounterGUID = parent.GroupEncounterGUID;
			this.BattleActionProvider = battleActionProvider;
			this.Radius = radius;
			this.EntityFilter = entityFilter;
			this.Position = position;

			// Appending the GUID gives each area's simulation object and its backup a distinct
			// name, e.g. "EffectArea#" plus the GUID, then "_Backup".
			this.BuildSimulationObject("EffectArea#" + this.EncounterEntityGUID);
		}

		public IBattleActionProvider BattleActionProvider
		{
			get;
			private set;
		}

		public override EncounterEntityType Type
		{
			get
			{
				return EncounterEntityType.EffectArea;
			}
		}

		public Vector3 Position
		{
			get;
			private set;
		}

		public float Radius
		{
			get;
			private set;
		}

		public EncounterEntityFilterDefinition EntityFilter
		{
			get;
			private set;
		}

		public override StaticString SimulationObjectDefaultDescriptor
		{
			get
			{
				return EncounterEffectArea.defaultSimulationClass;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (this.disposed)
			{
				return;
			}
			base.Dispose(disposing);

			if (disposing)
			{
				this.EntityFilter = null;
				this.BattleActionProvider = null;
				this.disposed = true;
			}
		}
	}
