/*
 * Definition that refuses every launch through CanBeLaunched, whatever the arguments, and returns
 * null from GenerateProgram, so these calls never produce a program of this kind.
 */
#region Using declarations

using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;

#endregion

public class PlaceViewerOffenseHackingProgramDefinition : OffenseHackingProgramDefinition
{
	#region Constructors
	public PlaceViewerOffenseHackingProgramDefinition()
	{
	}
	#endregion


	#region Methods
	public override bool CanBeLaunched(Empire initiator, IHackingProgramTarget target, HackingProgramContext context = null, bool checkContext = false, List<FailureInfo> failureInfos = null)
	{
		return false;
	}

	public override HackingProgram GenerateProgram(GameEntityGUID guid, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
	{
		return null;
	}
	#endregion
}
