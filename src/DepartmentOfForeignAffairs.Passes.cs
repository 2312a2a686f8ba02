using System;
using System.Collections;
using Cyrotor.Unity.Simulation;

public partial class DepartmentOfForeignAffairs
{
	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		// Only a minor empire holds relation points toward the major empires, so only it moves them.
		if (this.empire is MinorEmpire)
		{
			this.empire.RegisterPass("GameClientState_Turn_End", "UpdateMinorRelationsSimulation", this.GameClientState_Turn_End_UpdateMinorRelationsSimulation);
		}
	}

	/// <summary>
	/// Each turn end, the relation with every major empire moves by its trend: the Trend of the
	/// relation simulation, where relation effects put their modifiers, no lower than its
	/// MinimumTrend. The points stay no lower than its MinimumRelationPoint, and the simulation is
	/// left holding them as its RelationPoint. Runs before the effects count down, so an effect
	/// that ends this turn still counts.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_UpdateMinorRelationsSimulation(string context, string name)
	{
		if (this.Game == null)
		{
			yield break;
		}
		Empire[] empires = this.Game.Empires;
		for (int index = 0; index < empires.Length; index++)
		{
			if (!(empires[index] is MajorEmpire))
			{
				continue;
			}
			SimulationObjectWrapper relation = this.GetMinorRelationSimulationWrapper(empires[index]);
			float points = this.GetMinorRelationPoints(empires[index]);
			relation.SetPropertyBaseValue(SimulationProperties.MinorRelation.RelationPoint, points);
			relation.Refresh(true);
			float trend = relation.GetPropertyValue(SimulationProperties.MinorRelation.Trend);
			if (relation.HasProperty(SimulationProperties.MinorRelation.MinimumTrend))
			{
				trend = Math.Max(trend, relation.GetPropertyValue(SimulationProperties.MinorRelation.MinimumTrend));
			}
			float newPoints = points + trend;
			if (relation.HasProperty(SimulationProperties.MinorRelation.MinimumRelationPoint))
			{
				newPoints = Math.Max(newPoints, relation.GetPropertyValue(SimulationProperties.MinorRelation.MinimumRelationPoint));
			}
			relation.SetPropertyBaseValue(SimulationProperties.MinorRelation.RelationPoint, newPoints);
			this.SetMinorRelationPoint(newPoints, empires[index], true);
		}
	}
}
