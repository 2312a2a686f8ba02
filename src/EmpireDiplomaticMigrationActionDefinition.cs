using System;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using System.Xml.Serialization;

using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Population moved per migration, kept on the definition so it round-trips through the XML data.
/// </summary>
[XmlRoot("EmpireDiplomaticMigrationAction")]
[XmlType("EmpireDiplomaticMigrationAction")]
public class EmpireDiplomaticMigrationActionDefinition : EmpireDiplomaticActionDefinition
{
	// Needed to get this property here, as well as in the EmpireDiplomaticMigrationAction class, so 
	// we make sure that the process has correct consistency. Indeed, the validation method of the base EmpireDiplomaticActionDefinition
	// class accepts DipActions whose EntityActionContext are of type EntityActionContext_EmpireWithRelation
	// so in case we'd keep the property only in the action and not in the actionDefinition we'd get a broken XML and lose data
	[XmlAttribute("PopulationCount")]
	public int PopulationCount { get; set; }

	#region Entity Action
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is Empire))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire", new object[] { });
			return null;
		}

		if(!(context is EntityActionContext_EmpireWithRelation))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire", new object[] { });
			return null;
		}

		EmpireDiplomaticMigrationAction dipAction = new EmpireDiplomaticMigrationAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);
		return dipAction;
	}

	/// <summary>
	/// Migration can never be queued more than once.
	/// </summary>
	public override bool CanBeExecutedMultipleTimes(EntityActionContext context)
	{
		return false;
	}

	/// <summary>
	/// Beyond the base checks, this fails while an earlier migration ship is still alive. It also
	/// needs at least one colony of the major empire that has room for the population and can be
	/// reached by path from the minor empire's home system.
	/// </summary>
	public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CanBeExecuted(initiator, context, failureInfos, flag))
			return false;

		EntityActionContext_EmpireWithRelation contextAction = context as EntityActionContext_EmpireWithRelation;

		// Find if an automated ship is in the QG location and brings population
		DepartmentOfDefense doDefense = contextAction.MajorEmpire.GetAgency<DepartmentOfDefense>();
		foreach(Fleet f in doDefense.Fleets)
		{
			// A previous migration is recognised as an automated fleet with a single ship. That
			// ship carries exactly one population group of this size and of the minor empire's
			// major affinity.
			if( f.IsAutomated && f.ShipsCount == 1)
			{
				// Only look at the first ship
				Ship s = f.Ships[0];
				TransitingPopulation[] pop = s.PopulationOnBoard;

				// Check it's a migrating population
				if (pop != null && pop.Length == 1 && pop[0].Count == this.PopulationCount && pop[0].Affinity == contextAction.MinorEmpire.Faction.MajorPopulationAffinity.Affinity)
				{
					if (failureInfos != null)
						FailureInfo.Add(FailureFlags.PreviousAutomatedFleetStillAlive, failureInfos);

					return false;
				}
			}
		}

		DepartmentOfTheInterior doiMajor = contextAction.MajorEmpire.GetAgency<DepartmentOfTheInterior>();
		DepartmentOfTheInterior doiMinor = contextAction.MinorEmpire.GetAgency<DepartmentOfTheInterior>();

		bool foundValidSystem = false;
		// Go through all the systems and find a major system able to receive
		for(int i = 0; i < doiMajor.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem destination = doiMajor.ColonizedStarSystems[i];

			// Invalid systems that are in the colony state
			if (destination.State == StarSystemState.Colony && IsDestinationFull(destination, this.PopulationCount) && CanAutomatedShipReachDestination(contextAction.MajorEmpire, doiMinor.HomeSystem.NodePosition, destination.NodePosition))
			{
				foundValidSystem = true;
				break;
			}
		}

		if (!foundValidSystem)
		{
			if (failureInfos != null)
				FailureInfo.Add(FailureFlags.NoValidDestination, failureInfos);

			return false;
		}
		

		return true;
	}

	#region Business Logic
	/// <summary>
	/// The path is searched on behalf of the major empire and ignores closed borders. Any path
	/// found counts as reachable.
	/// </summary>
	public bool CanAutomatedShipReachDestination(Empire empire, NodePosition origin, NodePosition destination)
	{
		PathfindingData pathfindingData = new PathfindingData(empire);
		PathfindingRequestSettings pathfindingSettings = new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder, 0);
		IPathfindingService pathfindingService = Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>();
		Game.AssertNotNull(pathfindingService);
		GalaxyPath path = pathfindingService.FindPath(pathfindingData, origin, destination, pathfindingSettings);
		return path != null;
	}

	/// <summary>
	/// True when free capacity covers the migration. For example, a maximum of 10 and 7 current
	/// population leaves 3, which accepts a migration of 3 but not 4.
	/// </summary>
	public bool IsDestinationFull(ColonizedStarSystem starSystem, int populationToMigrate)
	{
		return starSystem.MaximumPopulationCount - starSystem.PopulationCount >= populationToMigrate;
	}

	#endregion
	#endregion
}
