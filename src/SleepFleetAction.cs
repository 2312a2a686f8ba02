/*
 * Keeps a fleet asleep until something worth waking it for appears, then asks the server to end
 * the action. Load records whether the expedition and planet destruction actions were already
 * available, and each server begin turn posts a terminate order with the matching cause for either
 * one that has since become available. Sightings reported to the server are split in two. Foreign
 * fleets seen during a short registration window are remembered as already known, and later
 * unknown fleets without friendly influence wake the fleet as EnemyDetected. The known-fleet list
 * is saved from version 1 on, and termination raises EventFleetFinishedSleep with the cause set
 * through SetInterruptionCause.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

[SerializationVersion(1u)]
public class SleepFleetAction : FleetAction
{
	public enum InterruptionCause
	{
		EnemyDetected,
		ExpeditionAvailable,
		PlanetDestructionAvailable
	}

	private InterruptionCause interruptionCause;

	private bool startedWithExpeditionAvailable;

	private bool startedWithDestructionAvailable;

	/// <summary>
	/// Null until the first sighting; its creation opens the registration window.
	/// </summary>
	private List<GameEntityGUID> fleetsSeenAtStart;

	/// <summary>
	/// True from the first sighting until the next ClientUpdate, so fleets seen in the same burst
	/// as that first sighting count as already present rather than as new arrivals.
	/// </summary>
	private bool isRegisteringFleetsSeenAtStart;

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public SleepFleetAction(ulong entityActionID, SleepFleetActionDefinition definition, Fleet initiator)
		: base(entityActionID, definition, initiator, null)
	{
	}

	protected SleepFleetAction()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Version 0 data carries no list, so it stays null and the next sighting opens a fresh
		// registration window.
		if (versionNumber >= 1)
		{
			this.fleetsSeenAtStart = serializer.SerializeElement("FleetsSeenAtStart", this.fleetsSeenAtStart);
		}
	}

	public void SetInterruptionCause(InterruptionCause interruptionCause)
	{
		this.interruptionCause = interruptionCause;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		Game.AssertNotNull(base.Fleet);
		base.Fleet.ServerVisibleEntitySeen += Fleet_ServerVisibleEntitySeen;
		this.startedWithExpeditionAvailable = IsActionAvailable(ExpeditionFleetActionDefinition.ActionDefinitionReference);
		this.startedWithDestructionAvailable = IsActionAvailable(DestroyPlanetFleetActionDefinition.ActionDefinitionReference);
		return true;
	}

	public override void Release()
	{
		base.Fleet.ServerVisibleEntitySeen -= Fleet_ServerVisibleEntitySeen;
		base.Release();
	}

	public override void ServerBeginTurn(PlayerController serverPlayerController)
	{
		base.ServerBeginTurn(serverPlayerController);
		// Only a change from unavailable to available counts. If both actions become available in
		// the same turn, two orders are posted, one for each cause.
		if (!this.startedWithExpeditionAvailable && IsActionAvailable(ExpeditionFleetActionDefinition.ActionDefinitionReference))
		{
			OrderTerminateSleepFleetAction order = new OrderTerminateSleepFleetAction(base.FleetEmpireIndex, base.Id, InterruptionCause.ExpeditionAvailable);
			serverPlayerController.PostOrder(order);
		}
		if (!this.startedWithDestructionAvailable && IsActionAvailable(DestroyPlanetFleetActionDefinition.ActionDefinitionReference))
		{
			OrderTerminateSleepFleetAction order2 = new OrderTerminateSleepFleetAction(base.FleetEmpireIndex, base.Id, InterruptionCause.PlanetDestructionAvailable);
			serverPlayerController.PostOrder(order2);
		}
	}

	protected override void ClientUpdate()
	{
		base.ClientUpdate();
		if (this.isRegisteringFleetsSeenAtStart)
		{
			this.isRegisteringFleetsSeenAtStart = false;
		}
	}

	protected override void ClientTerminate()
	{
		if (base.Fleet != null && !base.Fleet.IsDestroyed)
		{
			IEventService service = Services.GetService<IEventService>();
			Game.AssertNotNull(service);
			service.Notify(new EventFleetFinishedSleep(base.Fleet.Empire, base.Fleet, this.interruptionCause));
		}
		base.ClientTerminate();
	}

	private bool IsActionAvailable(StaticString actionName)
	{
		EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(actionName);
		Game.AssertNotNull(entityActionDefinition);
		Game.Assert(entityActionDefinition.IsAbleToFindAvailableContexts, "{0} cannot find available contexts.", actionName);
		// An action that finds no context for the fleet counts as unavailable without calling
		// CanBeExecuted.
		EntityActionContext availableContext = entityActionDefinition.GetAvailableContext(base.Fleet, null);
		if (availableContext == null)
		{
			return false;
		}
		return entityActionDefinition.CanBeExecuted(base.Fleet, availableContext);
	}

	private void Fleet_ServerVisibleEntitySeen(object sender, IVisibleEntityEventArgs e)
	{
		Fleet fleet = e.GameEntity as Fleet;
		if (fleet == null || fleet.IsDestroyed)
		{
			return;
		}
		if (this.fleetsSeenAtStart == null)
		{
			this.isRegisteringFleetsSeenAtStart = true;
			this.fleetsSeenAtStart = new List<GameEntityGUID>();
		}
		// Fleets of the sleeping fleet's own empire and fleets already known are ignored, whether
		// or not the window is open.
		if (this.fleetsSeenAtStart.Contains(fleet.GUID) || fleet.Empire.Index == base.FleetEmpireIndex)
		{
			return;
		}
		if (this.isRegisteringFleetsSeenAtStart)
		{
			this.fleetsSeenAtStart.Add(fleet.GUID);
		}
		else if (e.CanSendOrders && !DepartmentOfForeignAffairs.HasDiplomaticAbility(fleet.DisplayedEmpire, base.FleetEmpireIndex, DiplomaticAbilityDefinition.Names.FriendlyInfluence))
		{
			// Marks the action before posting, so it waits for the termination order rather than
			// reacting again on its own.
			SetAsWaitingForTerminationSignal();
			OrderTerminateSleepFleetAction order = new OrderTerminateSleepFleetAction(base.FleetEmpireIndex, base.Id, InterruptionCause.EnemyDetected);
			base.Fleet.Empire.PlayerControllers.Server.PostOrder(order);
		}
	}
}
