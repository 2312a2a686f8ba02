/*
 * Schedules a colonized star system for decolonization. While the action is live on the client,
 * the system is flagged as scheduled. At the server's end of turn, a decolonize order is posted
 * through the owning empire's server controller.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using System;

public class DecolonizeStarSystemAction : StarSystemAction
{
	public static readonly StaticString ActionDefinitionReference = "DecolonizeStarSystemAction";

	public DecolonizeStarSystemActionDefinition DecolonizeStarSystemActionDefinition
	{
		get
		{
			return base.Definition as DecolonizeStarSystemActionDefinition;
		}
	}

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public DecolonizeStarSystemAction(ulong entityActionID, DecolonizeStarSystemActionDefinition definition, ColonizedStarSystem initiator) : base(entityActionID, definition, initiator, null)
	{
	}

	protected DecolonizeStarSystemAction()
	{
	}
	
	public override void ServerEndTurn()
	{
		base.ServerEndTurn();
		
		Game.AssertNotNull(base.ColonizedStarSystem.Empire.PlayerControllers.Server);
		
		DepartmentOfTheInterior agency = base.ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
		// Both flags are false when the empire has no interior agency. The third order argument is
		// true only when neither flag is set.
		bool marketOutposts = agency != null && agency.CanBuyOutposts;
		bool marketRoots = agency != null && agency.CanUseRoots();
		
		Order order = new OrderDecolonize(base.ColonizedStarSystem.Empire.Index, base.ColonizedStarSystem.GUID, !marketOutposts && !marketRoots, marketOutposts);
		base.ColonizedStarSystem.Empire.PlayerControllers.Server.PostOrder(order);
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		// Each client end of turn cancels the action with CancelAction(false).
		CancelAction(false);
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		base.ColonizedStarSystem.IsScheduledForDecolonization = true;
	}

	protected override void ClientFinalize()
	{
		// Cleared before the base finalize, which undoes the flag set in ClientInitialize.
		base.ColonizedStarSystem.IsScheduledForDecolonization = false;
		base.ClientFinalize();
	}
}
