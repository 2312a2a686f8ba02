/*
 * Offensive program type that adds no behaviour to OffenseHackingProgram. Its public constructor
 * takes only a PlaceViewerOffenseHackingProgramDefinition, whose GenerateProgram returns null.
 */
#region Using declarations


using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using Cyrotor.Serialization;

#endregion

public class PlaceViewerOffenseHackingProgram : OffenseHackingProgram
{
	#region Constructors
	public PlaceViewerOffenseHackingProgram(GameEntityGUID guid, PlaceViewerOffenseHackingProgramDefinition definition, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
		: base(guid, definition, initiator, target, context)
	{
	}

	protected PlaceViewerOffenseHackingProgram()
		: base()
	{
	}
	#endregion
}
