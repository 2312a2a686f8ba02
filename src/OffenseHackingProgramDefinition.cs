/*
 * Definition for offensive programs. For star-system targets it narrows the base target check: the
 * system must not be owned by the initiator and must have a non-trace operation of the initiator
 * passing through its node. It marks programs as offensive, and GenerateProgram builds an
 * OffenseHackingProgram.
 */
#region Using declarations

using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;

#endregion

public class OffenseHackingProgramDefinition : HackingProgramDefinition
{
	#region Constructors
	public OffenseHackingProgramDefinition()
	{
	}
	#endregion

	#region Methods
	/// <summary>
	/// The base check runs first, so its visibility rules and Discard reasons take precedence over
	/// the offense-specific reasons below.
	/// </summary>
	public override bool CheckTarget(Empire initiator, IHackingProgramTarget target, List<FailureInfo> failureInfos = null)
	{
		if (base.CheckTarget(initiator, target, failureInfos) == false)
		{
			return false;
		}

		if (this.TargetType == HackingTargetType.ColonizedStarSystem)
		{
			ColonizedStarSystem colonizedStarSystem = target as ColonizedStarSystem;
			if (colonizedStarSystem == null)
			{
				FailureInfo.Add(FailureFlags.ProgramTargetMustBeAColony, failureInfos);
				return false;
			}

			if (colonizedStarSystem.Empire == initiator)
			{
				FailureInfo.Add(FailureFlags.MustNotOwnProgramTarget, failureInfos);
				return false;
			}

			IHackingService hackingService = Services.GetService<IHackingService>();
			Game.AssertNotNull(hackingService);
			bool nodeIsReachable = false;
			// Any non-trace operation through the node makes it reachable.
			foreach (HackingOperation operation in hackingService.GetEmpireHackingOperationsThroughNode(initiator, colonizedStarSystem.NodePosition, false))
			{
				if (operation.IsTraceOperation == false)
				{
					nodeIsReachable = true;
					break;
				}
			}
			if (nodeIsReachable == false)
			{
				FailureInfo.Add(FailureFlags.NoOperationPassesThroughThisNode, failureInfos);
				return false;
			}
		}

		return true;
	}

	public override bool GetIsOffensiveProgram()
	{
		return true;
	}

	public override HackingProgram GenerateProgram(GameEntityGUID guid, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
	{
		return new OffenseHackingProgram(guid, this, initiator, target, context);
	}
	#endregion
}
