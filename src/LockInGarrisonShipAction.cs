/*
 * Locks a ship in a garrison for a number of turns scaled by game speed. It releases the ship once
 * that count has run out and the ending prerequisites hold. The count is set at construction,
 * decremented at each client end of turn and serialized, and the server checks it on update before
 * posting a termination order. Clients raise an event when the lock begins and, unless recovery is
 * silent, when it ends.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using System.IO;
using UnityEngine;

public class LockInGarrisonShipAction : ShipAction
{
	public static readonly StaticString LockInGarrisonAfterDestructionActionName = "LockInGarrisonAfterDestructionShipAction";

	public static readonly StaticString LockInGarrisonAfterColonizationActionName = "LockInGarrisonAfterColonizationShipAction";

	private LockInGarrisonShipActionDefinition lockInGarrisonActionDefinition;

	/// <summary>
	/// Stays -1 until it is set by the main constructor or by deserialization.
	/// </summary>
	private int remainingTurns = -1;

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public int RemainingTurns
	{
		get
		{
			return this.remainingTurns;
		}
	}

	public LockInGarrisonShipAction(ulong entityActionID, LockInGarrisonShipActionDefinition definition, Ship ship, EntityActionContext_Garrison context)
		: base(entityActionID, definition, ship, context)
	{
		float gameSpeedMultiplier = 1f;
		if (ship.Empire != null)
		{
			gameSpeedMultiplier = ship.Empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
		}
		// Turns are rounded up after scaling; for example, 3 requested at a 1.5 multiplier gives
		// 5. A ship with no empire uses a multiplier of 1.
		this.remainingTurns = Mathf.CeilToInt((float)definition.RequestedTurnsCount * gameSpeedMultiplier);
		this.lockInGarrisonActionDefinition = definition;
	}

	protected LockInGarrisonShipAction()
		: base()
	{
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		// Instances built by the parameterless constructor get the typed definition here instead.
		this.lockInGarrisonActionDefinition = (this.Definition as LockInGarrisonShipActionDefinition);
		return true;
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(this.remainingTurns);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		this.remainingTurns = reader.ReadInt32();
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		// The count may drop below zero while prerequisites block release, and ServerUpdate treats
		// any value at or below zero as expired.
		this.remainingTurns--;
	}

	public override void ServerUpdate(PlayerController playerController)
	{
		base.ServerUpdate(playerController);
		if (this.State != EntityActionState.Main)
		{
			return;
		}
		if (this.remainingTurns > 0)
		{
			return;
		}
		// Every ending prerequisite must pass against the ship; a single failure defers release to
		// a later update.
		if (this.lockInGarrisonActionDefinition != null && this.lockInGarrisonActionDefinition.EndingPrerequisites != null)
		{
			for (int i = 0; i < this.lockInGarrisonActionDefinition.EndingPrerequisites.Length; i++)
			{
				if (!this.lockInGarrisonActionDefinition.EndingPrerequisites[i].Check(this.Ship.PrerequisiteContext))
				{
					return;
				}
			}
		}
		// The action is marked as waiting before the terminate order is posted.
		this.SetAsWaitingForTerminationSignal();
		playerController.PostOrder(new OrderTerminateEntityAction(this.Initiator.EmpireIndex, this.Id));
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.remainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.remainingTurns);
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		EntityActionContext_Garrison entityActionContext_Garrison = this.Context as EntityActionContext_Garrison;
		if (entityActionContext_Garrison != null)
		{
			Garrison garrison = entityActionContext_Garrison.Garrison;
			IEventService service = Services.GetService<IEventService>();
			service.Notify(new EventShipLockedInGarrison(this.Ship.Empire, this.Ship, garrison, this.remainingTurns));
		}
	}

	protected override void ClientTerminate()
	{
		// Silent recovery ends the lock without raising the recovered event.
		if (!this.lockInGarrisonActionDefinition.SilentRecovery)
		{
			EntityActionContext_Garrison entityActionContext_Garrison = this.Context as EntityActionContext_Garrison;
			if (entityActionContext_Garrison != null)
			{
				Garrison garrison = entityActionContext_Garrison.Garrison;
				IEventService service = Services.GetService<IEventService>();
				service.Notify(new EventShipLockedInGarrisonRecovered(this.Ship.Empire, this.Ship, garrison));
			}
		}
		base.ClientTerminate();
	}
}
