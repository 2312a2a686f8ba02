/*
 * Each server end of turn posts a decolonize order for the system that owns the action. Each
 * client end turn then cancels the action.
 */
using System;
using Cyrotor;

public class DecolonizeGhostAction : StarSystemAction
{
	public static readonly Cyrotor.StaticString ActionDefinitionReference = new Cyrotor.StaticString("DecolonizeGhostAction");

	public DecolonizeGhostAction(ulong entityActionID, DecolonizeGhostActionDefinition definition, ColonizedStarSystem initiator) : base(entityActionID, definition, initiator, null)
	{
	}

	protected DecolonizeGhostAction() : base()
	{
	}

	public DecolonizeGhostActionDefinition DecolonizeGhostActionDefinition
	{
		get { return this.Definition as DecolonizeGhostActionDefinition; }
	}

	public override bool SkipSerialization
	{
		get { return false; }
	}

	public override void ServerEndTurn()
	{
		base.ServerEndTurn();
		// The order is posted through the empire's server controller, so that controller must
		// exist.
		Game.AssertNotNull(this.ColonizedStarSystem.Empire.PlayerControllers.Server);
		Order order = new OrderDecolonize(this.ColonizedStarSystem.Empire.Index, this.ColonizedStarSystem.GUID, false, false);
		this.ColonizedStarSystem.Empire.PlayerControllers.Server.PostOrder(order);
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		CancelAction(false);
	}
}
