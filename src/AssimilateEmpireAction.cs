/*
 * Hands a minor empire's home system to the initiating empire. On the server, ServerInitialize
 * posts an order swapping the system's owner and then an order terminating this action. On
 * clients, the minor empire is flagged as being integrated from initialization until finalization,
 * and termination raises a colonization-by-assimilation event when the home system still exists.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using System;

public class AssimilateEmpireAction : EmpireDiplomaticAction
{
	public AssimilateEmpireAction(ulong entityActionID, AssimilateEmpireActionDefinition definition, Empire initiator, EntityActionContext_EmpireWithRelation context)
		: base(entityActionID, definition, initiator, context)
	{
	}

	protected AssimilateEmpireAction()
		: base()
	{
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		DepartmentOfTheInterior agency = this.Context_Empire.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
		// Without a home system there is nothing to transfer, so the action fails after a warning
		// and no orders are posted.
		if (agency.HomeSystem == null)
		{
			Game.LogWarning("{0} has no HomeSystem", new object[]
			{
				this.Context_Empire.MinorEmpire
			});
			return false;
		}
		OrderSwapColonizedStarSystemOwner swapOwnerOrder = new OrderSwapColonizedStarSystemOwner(this.Context_Empire.MinorEmpire.Index, agency.HomeSystem, this.Empire, this.Empire, true, false, true, false);
		this.Empire.PlayerControllers.Server.PostOrder(swapOwnerOrder);
		OrderTerminateEntityAction terminateOrder = new OrderTerminateEntityAction(this.Empire.Index, base.Id);
		this.Empire.PlayerControllers.Server.PostOrder(terminateOrder);
		return true;
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		this.Context_Empire.MinorEmpire.IsBeingIntegrated = true;
	}

	protected override void ClientTerminate()
	{
		base.ClientTerminate();
		DepartmentOfTheInterior agency = this.Context_Empire.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
		if (agency.HomeSystem != null)
		{
			IEventService service = Services.GetService<IEventService>();
			service.Notify(new EventColonizationByAssimilation(this.Empire, agency.HomeSystem));
		}
	}

	protected override void ClientFinalize()
	{
		// The flag is cleared before base finalization, the reverse of ClientInitialize, which
		// sets it after base initialization.
		this.Context_Empire.MinorEmpire.IsBeingIntegrated = false;
		base.ClientFinalize();
	}
}
