/*
 * Program that moves one of the initiator's hacking operations onto a new path and target. On
 * client initialize it hands the target operation, the context's node path and the context's new
 * target to the hacking service. On client cancel, if that operation is not yet finalized, it
 * raises a reroute-loss event and cancels the operation before base cancellation. TargetOperation
 * and RerouteContext are casts and are null when Target or Context has another type.
 */
#region Using declarations


using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Event;
using Cyrotor.Serialization;

#endregion

public class RerouteOffenseHackingProgram : OffenseHackingProgram
{
	#region Constructors
	public RerouteOffenseHackingProgram(GameEntityGUID guid, RerouteOffenseHackingProgramDefinition definition, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
		: base(guid, definition, initiator, target, context)
	{
	}

	protected RerouteOffenseHackingProgram()
		: base()
	{
	}
	#endregion


	#region Properties
	public HackingOperation TargetOperation { get { return this.Target as HackingOperation; } }

	public HackingProgramContext_NodePositionsAndTarget RerouteContext { get { return this.Context as HackingProgramContext_NodePositionsAndTarget; } }
	#endregion


	#region Methods
	public override bool LoadGame(Game game)
	{
		if (base.LoadGame(game) == false)
		{
			return false;
		}

		return true;
	}

	public override void ClientInitialize()
	{
		base.ClientInitialize();

		// Uses the context without null checks; the definition's CheckContext is what validates
		// its shape.
		this.HackingService.RerouteHackingOperation(this.TargetOperation, this.RerouteContext.NodePositions, this.RerouteContext.HackingOperationTarget);
	}

	public override void ClientCancel()
	{
		if (this.TargetOperation.IsFinalized == false)
		{
			IEventService eventService = Services.GetService<IEventService>();
			Game.AssertNotNull(eventService);
			eventService.Notify(new EventHackingOperationCanceledByRerouteLoss(this.Initiator, this.TargetOperation.TargetNode, this.TargetOperation));
			this.HackingService.CancelHackingOperation(this.TargetOperation);
		}

		base.ClientCancel();
	}
	#endregion
}
