/*
 * Definition whose GenerateProgram creates a PlaceViewerDefenseHackingProgram bound to this
 * definition; every launch check is inherited from DefenseHackingProgramDefinition.
 */
#region Using declarations


using Cyrotor;
using Cyrotor.Unity.Framework;

#endregion

public class PlaceViewerDefenseHackingProgramDefinition : DefenseHackingProgramDefinition
{
	#region Constructors
	public PlaceViewerDefenseHackingProgramDefinition()
	{
	}
	#endregion


	#region Methods
	public override HackingProgram GenerateProgram(GameEntityGUID guid, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
	{
		return new PlaceViewerDefenseHackingProgram(guid, this, initiator, target, context);
	}
	#endregion
}
