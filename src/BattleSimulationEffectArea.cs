/*
 * Tracks which filtered sub-entities are inside a circular area on the horizontal plane, and
 * raises EnterArea and ExitArea events when they cross its edge. Ignite copies the radius, filter,
 * position and battle actions from the reference area; PhaseUpdate then checks each group's
 * filtered sub-entities against the remembered inside set.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class BattleSimulationEffectArea : BattleSimulationEntity
{
	protected bool ignited;

	private List<IBattleSimulationEntity> insideEntities = new List<IBattleSimulationEntity>();

	private float sqrRadius;

	public float Radius { get; private set; }

	public EncounterEntityFilterDefinition EntityFilter { get; private set; }

	public virtual IEnumerator Ignite(BattleSimulation simulation, EncounterEffectArea referenceEffectArea)
	{
		if (referenceEffectArea == null)
		{
			throw new ArgumentNullException("referenceEffectArea");
		}
		Initialize(simulation, referenceEffectArea);
		Radius = referenceEffectArea.Radius;
		// The squared radius is cached so IsPositionInArea can compare squared distances without a
		// square root.
		sqrRadius = Radius * Radius;
		EntityFilter = referenceEffectArea.EntityFilter;
		Position = referenceEffectArea.Position;
		base.BattleActions = new List<BattleActionDefinition>();
		foreach (BattleActionDefinition battleAction in referenceEffectArea.BattleActionProvider.GetBattleActions())
		{
			AddBattleAction(battleAction);
		}
		PostInitialize();
		// ignited is set last, so PhaseUpdate does nothing until all setup is done.
		ignited = true;
		yield break;
	}

	public override void PhaseStart(BattleSimulation simulation)
	{
	}

	public override void PhaseUpdate(BattleSimulation simulation)
	{
		if (base.Status == EncounterEntityStatus.Destroyed)
		{
			UpdateDestruction(simulation);
		}
		if (!ignited)
		{
			return;
		}
		for (int i = 0; i < simulation.Groups.Length; i++)
		{
			BattleSimulationGroup battleSimulationGroup = simulation.Groups[i];
			// An event is raised only when an entity changes side, because insideEntities records
			// who is already in. Entities are only tested while the filter returns them.
			foreach (IBattleSimulationEntity subEntity in battleSimulationGroup.GetFilteredSubEntities(battleSimulationGroup.SubEntities, EntityFilter, this))
			{
				if (!insideEntities.Contains(subEntity))
				{
					if (IsPositionInArea(subEntity.Position))
					{
						simulation.RaiseBattleSimulationEvent(EncounterEventType.EnterArea, this, subEntity);
						insideEntities.Add(subEntity);
					}
				}
				else if (!IsPositionInArea(subEntity.Position))
				{
					simulation.RaiseBattleSimulationEvent(EncounterEventType.ExitArea, this, subEntity);
					insideEntities.Remove(subEntity);
				}
			}
		}
	}

	public override void PhaseEnd(BattleSimulation simulation)
	{
	}

	protected override void Dispose(bool disposing)
	{
		if (!disposed)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				insideEntities.Clear();
				disposed = true;
			}
		}
	}

	private bool IsPositionInArea(Vector3 position)
	{
		// Height is ignored, so the area is a vertical cylinder; with radius 10, an offset of (6,
		// 50, 8) gives 36 + 64 = 100 and counts as inside.
		Vector3 vector = Position - position;
		vector = new Vector3(vector.x, 0f, vector.z);
		float sqrMagnitude = vector.sqrMagnitude;
		return sqrMagnitude <= sqrRadius;
	}
}
