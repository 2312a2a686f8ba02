using System;
using System.Collections;
using Cyrotor.Unity.Framework;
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

	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		IEventService eventService = Services.GetService<IEventService>();
		if (this.empire is MajorEmpire && eventService != null)
		{
			eventService.EventRaised += this.EventService_EventRaised;
		}
	}

	protected override void OnRelease()
	{
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.EventRaised -= this.EventService_EventRaised;
		}
		base.OnRelease();
	}

	/// <summary>
	/// A major empire whose vision reaches another major's fleet or system meets it: both leave
	/// Unknown for cold war.
	/// </summary>
	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		EventEmpireSeen seen = e.RaisedEvent as EventEmpireSeen;
		MajorEmpire other = (seen != null && seen.EmpireWhoSaw == this.empire) ? seen.EmpireWhoHasBeenSeen as MajorEmpire : null;
		DiplomaticRelation relation = this.GetDiplomaticRelation(other);
		if (relation == null || relation.State == null || relation.State.Name != DiplomaticRelationState.Names.Major.Unknown)
		{
			return;
		}
		this.SetDiplomaticRelationState(other, DiplomaticRelationState.Names.Major.ColdWar, true);
		other.GetAgency<DepartmentOfForeignAffairs>().SetDiplomaticRelationState(this.empire, DiplomaticRelationState.Names.Major.ColdWar, true);
		((IEventService)sender).Notify(new EventMajorEmpireMet(this.empire, other, seen.Witness));
		((IEventService)sender).Notify(new EventMajorEmpireMet(other, this.empire, seen.Witness));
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
