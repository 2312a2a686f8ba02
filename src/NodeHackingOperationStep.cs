/*
 * Hacking operation step for a single map node that works out how fast an empire progresses there
 * and how much progress it needs. Speed is a product of empire, colony, diplomatic, backdoor,
 * ghost system, time bubble and hacking program multipliers. The required amount comes from the
 * colony, the special node definition or the star system node. GetRemainingTurns combines both
 * with the empire's net progress to estimate the turns left. LoadGame must run before the speed or
 * requirement queries, since it caches the colony repository they read.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class NodeHackingOperationStep : HackingOperationStep, ISerializable
{
	private IColonizedStarSystemRepositoryService systemRepositoryService;

	private float specialNodeRequiredStock;

	public NodeHackingOperationStep(NodePosition position)
		: base(position)
	{
	}

	public NodeHackingOperationStep()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	public override void LoadGame(Game game)
	{
		base.LoadGame(game);
		systemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(systemRepositoryService);
	}

	public override void Release()
	{
		systemRepositoryService = null;
		base.Release();
	}

	/// <summary>
	/// Starts from the empire's node speed and multiplies in each factor that applies, so any
	/// factor of zero makes the result zero. For example, an empire speed of 1.0, a foreign
	/// colony's 0.5 with no diplomatic entry and one own backdoor at 2.0 give 1.0.
	/// </summary>
	public override float GetSpeedMultiplier(Empire empire)
	{
		float multiplier = ((SimulationObjectWrapper)empire).GetPropertyValue(SimulationProperties.Empire.HackingNodeSpeed);
		if (systemRepositoryService.TryGetColony(base.Position, out var colony))
		{
			if (colony.Empire == empire)
			{
				multiplier *= colony.GetPropertyValue(SimulationProperties.StarSystem.HackingSpeedMultiplierForSelf);
			}
			else
			{
				multiplier *= colony.GetPropertyValue(SimulationProperties.StarSystem.HackingSpeedMultiplierForOthers);
				DepartmentOfForeignAffairs departmentOfForeignAffairs = colony.Empire.GetAgency<DepartmentOfForeignAffairs>();
				Game.AssertNotNull(departmentOfForeignAffairs);
				SimulationObjectWrapper diplomaticEmpire = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(empire.Index);
				if (diplomaticEmpire != null)
				{
					multiplier *= diplomaticEmpire.GetPropertyValue(SimulationProperties.DiplomaticEmpire.HackingSpeedMultiplier);
				}
			}
		}
		// Only backdoors belonging to the queried empire count, both on this node and on
		// neighbouring nodes.
		for (int i = 0; i < base.GameNode.HackingOperationBackdoors.Count; i++)
		{
			HackingOperationBackdoor hackingOperationBackdoor = base.GameNode.HackingOperationBackdoors[i];
			if (hackingOperationBackdoor.Empire != empire)
			{
				continue;
			}
			multiplier *= hackingOperationBackdoor.GetPropertyValue(SimulationProperties.HackingOperationBackdoor.HackingSpeedMultiplierFromBackdoor);
		}
		for (int j = 0; j < base.GameNode.NeighbourHackingOperationBackdoors.Count; j++)
		{
			HackingOperationBackdoor hackingOperationBackdoor2 = base.GameNode.NeighbourHackingOperationBackdoors[j];
			if (hackingOperationBackdoor2.Empire != empire)
			{
				continue;
			}
			multiplier *= hackingOperationBackdoor2.GetPropertyValue(SimulationProperties.HackingOperationBackdoor.HackingSpeedMultiplierFromBackdoor);
		}
		IColonizedStarSystemRepositoryService starSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(starSystemRepositoryService);
		// Ghost systems of the queried empire speed up progress here and at each neighbour
		// returned for that empire.
		foreach (ColonizedStarSystem starSystem in starSystemRepositoryService.GetValues(base.GameNode.NodePosition))
		{
			if (starSystem.State != StarSystemState.Ghost)
			{
				continue;
			}
			if (starSystem.Empire != empire)
			{
				continue;
			}
			multiplier *= starSystem.GetPropertyValue(SimulationProperties.StarSystem.HackingSpeedMultiplierFromGhostSystem);
		}
		foreach (GameNode neighbour in base.GameNode.GetNeighbours(empire))
		{
			foreach (ColonizedStarSystem neighbourStarSystem in starSystemRepositoryService.GetValues(neighbour.NodePosition))
			{
				if (neighbourStarSystem.State == StarSystemState.Ghost && neighbourStarSystem.Empire == empire)
				{
					multiplier *= neighbourStarSystem.GetPropertyValue(SimulationProperties.StarSystem.HackingSpeedMultiplierFromGhostSystem);
				}
			}
		}
		ITimeBubbleRepositoryService timeBubbleRepositoryService = Services.GetService<ITimeBubbleRepositoryService>();
		Game.AssertNotNull(timeBubbleRepositoryService);
		foreach (TimeBubble timeBubble in timeBubbleRepositoryService.GetTimeBubbles(base.Position))
		{
			multiplier *= timeBubble.GetPropertyValue(SimulationProperties.TimeBubble.HackingSpeedMultiplierFromTimeBubble);
		}
		// Every hacking program on the node contributes, using its self multiplier for the
		// empire's own programs and its others multiplier for everyone else's.
		for (int k = 0; k < base.GameNode.HackingPrograms.Count; k++)
		{
			HackingProgram hackingProgram = base.GameNode.HackingPrograms[k];
			if (hackingProgram.Initiator == empire)
			{
				multiplier *= hackingProgram.GetPropertyValue(SimulationProperties.HackingProgram.HackingSpeedMultiplierForSelf);
			}
			else
			{
				multiplier *= hackingProgram.GetPropertyValue(SimulationProperties.HackingProgram.HackingSpeedMultiplierForOthers);
			}
		}
		return multiplier;
	}

	public override float GetRequiredProgress(Empire empire)
	{
		// An empire needs no progress on its own colony, while other empires use the colony's
		// property. Nodes without a colony fall back to the special node definition or to the star
		// system simulation object.
		if (systemRepositoryService.TryGetColony(base.Position, out var colony))
		{
			return (colony.Empire == empire) ? 0f : colony.GetPropertyValue(SimulationProperties.StarSystem.RequiredHackingProgress);
		}
		if (base.GameNode is SpecialNode)
		{
			return ((SpecialNode)base.GameNode).SpecialNodeDefinition.RequiredHackingProgress;
		}
		StarSystemNode starSystemNode = base.GameNode as StarSystemNode;
		Game.AssertNotNull(starSystemNode);
		return starSystemNode.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.RequiredHackingProgress);
	}

	public int GetRemainingTurns(Empire empire, StaticString netProgressProperty)
	{
		if (base.IsFinished)
		{
			return 0;
		}
		float propertyValue = ((SimulationObjectWrapper)empire).GetPropertyValue(netProgressProperty);
		float speedMultiplier = GetSpeedMultiplier(empire);
		// Zero or negative speed or net progress means the step never completes, which is reported
		// as int.MaxValue.
		if (speedMultiplier <= 0f || propertyValue <= 0f)
		{
			return int.MaxValue;
		}
		float stockProgress = base.Stock / speedMultiplier;
		float requiredProgress = GetRequiredProgress(empire) / speedMultiplier;
		// Both amounts are divided by speed, so turns are (required − stock) / speed / net
		// progress, rounded up. Stock 10, required 50, speed 2 and net progress 5 give (25 − 5) /
		// 5 = 4 turns. Stock above the requirement yields zero or a negative count.
		return (int)Math.Ceiling((requiredProgress - stockProgress) / propertyValue);
	}

	public override string ToString()
	{
		return $"NodeHackingStep({base.GameNode})";
	}
}
