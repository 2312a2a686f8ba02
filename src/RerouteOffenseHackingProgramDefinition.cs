/*
 * Definition for rerouting one of the initiator's own hacking operations. The target must be a
 * non-trace operation that has not finished its steps. A context is required, holding a new node
 * path that ends at a new target node. CheckContext rejects paths identical to the current one and
 * paths that revisit a node from their leading part. The offense star-system checks do not apply
 * because TargetType is HackingOperation.
 */
#region Using declarations

using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;

#endregion

public class RerouteOffenseHackingProgramDefinition : OffenseHackingProgramDefinition
{
	#region Constructors
	public RerouteOffenseHackingProgramDefinition()
	{
	}
	#endregion


	#region Properties
	public override bool RequiresContext { get { return true; } }

	public override HackingTargetType TargetType { get { return HackingTargetType.HackingOperation; } }

	/// <summary>
	/// Reported when OnlyOnePerTarget finds this definition already rerouting the same operation.
	/// </summary>
	public override StaticString ProgramAlreadyPresentOnTargetFailureFlag { get { return FailureFlags.ProgramAlreadyPresentOnThisOperation; } }
	#endregion


	#region Methods
	/// <summary>
	/// Checks run in order: context type, non-null target and non-empty path, path ending at the
	/// target's node, the operation's start being able to hack the new target, and then the path
	/// rules below.
	/// </summary>
	public override bool CheckContext(Empire initiator, IHackingProgramTarget target, HackingProgramContext context, List<FailureInfo> failureInfos = null)
	{
		if (base.CheckContext(initiator, target, context, failureInfos) == false)
		{
			return false;
		}

		HackingProgramContext_NodePositionsAndTarget contextAsNodePositionsAndTarget = context as HackingProgramContext_NodePositionsAndTarget;
		if (contextAsNodePositionsAndTarget == null)
		{
			FailureInfo.Add(FailureFlags.RerouteRequiresPathAndTarget, failureInfos);
			return false;
		}

		if (contextAsNodePositionsAndTarget.HackingOperationTarget == null ||
			contextAsNodePositionsAndTarget.NodePositions == null ||
			contextAsNodePositionsAndTarget.NodePositions.Length == 0)
		{
			FailureInfo.Add(FailureFlags.ErrorInvalidContext, failureInfos);
			return false;
		}
		if (contextAsNodePositionsAndTarget.NodePositions[contextAsNodePositionsAndTarget.NodePositions.Length - 1] != contextAsNodePositionsAndTarget.HackingOperationTarget.NodePosition)
		{
			FailureInfo.Add(FailureFlags.ErrorInvalidContext, failureInfos);
			return false;
		}

		HackingOperation targetOperation = target as HackingOperation;
		Game.AssertNotNull(targetOperation);

		if (targetOperation.Start.CanHack(contextAsNodePositionsAndTarget.HackingOperationTarget, false, false, targetOperation.GUID, failureInfos) == false)
		{
			return false;
		}

		if (targetOperation.NodePositions.Length == contextAsNodePositionsAndTarget.NodePositions.Length)
		{
			bool samePath = true;
			for (int i = 0; i < targetOperation.NodePositions.Length; i++)
			{
				if (targetOperation.NodePositions[i] != contextAsNodePositionsAndTarget.NodePositions[i])
				{
					samePath = false;
					break;
				}
			}

			if (samePath == true)
			{
				FailureInfo.Add(FailureFlags.RerouteUsingSamePath, failureInfos);
				return false;
			}
		}

		
		// Integer division. If the last reached index is 3, the limit is 1 + 4 / 2 = 3, and
		// new-path positions 0 to 2 must not reappear at position 3 or later. Indexes -1 and 0
		// both give a limit of 1.
		int lastReachedIndex = targetOperation.GetLastReachedNodeStepIndex();
		int maxStartingNodeIndex = 1 + (lastReachedIndex + 1) / 2;
		bool nodesCantBeReused = false;

		for (int i = 0; i < maxStartingNodeIndex; i++)
		{
			for (int j = maxStartingNodeIndex; j < contextAsNodePositionsAndTarget.NodePositions.Length; j++)
			{
				if (contextAsNodePositionsAndTarget.NodePositions[i] == contextAsNodePositionsAndTarget.NodePositions[j])
				{
					nodesCantBeReused = true;
					break;
				}
			}

			if (nodesCantBeReused == true)
			{
				break;
			}
		}
		
		if (nodesCantBeReused == true)
		{
			FailureInfo.Add(FailureFlags.CannotHackThroughSameNodeTwice, failureInfos);
			return false;
		}

		return true;
	}

	/// <summary>
	/// The base checks already guarantee an operation owned by the initiator, so the cast below is
	/// non-null.
	/// </summary>
	public override bool CheckTarget(Empire initiator, IHackingProgramTarget target, List<FailureInfo> failureInfos = null)
	{
		if (base.CheckTarget(initiator, target, failureInfos) == false)
		{
			return false;
		}

		HackingOperation hackingOperation = target as HackingOperation;
		if (hackingOperation.IsTraceOperation == true)
		{
			FailureInfo.Add(FailureFlags.CannotRerouteTrace, failureInfos);
			return false;
		}

		// An operation whose current step index has reached the step count has no step left to
		// reroute.
		if (hackingOperation.CurrentStepIndex >= hackingOperation.Steps.Length)
		{
			FailureInfo.Add(FailureFlags.CannotRerouteWaintingForOutcomeProgram, failureInfos);
			return false;
		}

		return true;
	}

	public override HackingProgram GenerateProgram(GameEntityGUID guid, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
	{
		return new RerouteOffenseHackingProgram(guid, this, initiator, target, context);
	}
	#endregion
}
