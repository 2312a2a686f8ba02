/*
 * Validates incoming cancel and change orders on the server before they run. Each preprocessor
 * fetches a service, finds its target by GUID or empire index, and checks that target's state. On
 * the first failed check it logs a warning or an error and returns false; otherwise it returns
 * true. Two of them do more than check: the pirate-mark one writes the cancel cost into the order,
 * and the hacking-operation one posts a follow-up order. They share no state beyond the Services
 * lookup and the Game.Empires array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Diagnostics = Cyrotor.Diagnostics;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
	/// <summary>
	/// Uses two different empire indices. ActionEmpireIndex selects whose active pirate mark is
	/// looked up, while EmpireIndex selects the empire asking to cancel it and paying the cost.
	/// </summary>
	private bool CancelAttackSystemPirateDiplomaticActionPreprocessor(OrderCancelAttackSystemPirateDiplomaticAction order)
	{
		IPiratesManagementService service = Services.GetService<IPiratesManagementService>();
		Game.AssertNotNull(service);
		AttackSystemPirateDiplomaticAction activePirateMark = service.GetActivePirateMark(order.ActionEmpireIndex);
		if (activePirateMark == null)
		{
			Diagnostics.LogWarning(global::Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve Pirate mark for Empire#{2}.", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.ActionEmpireIndex
			});
			return false;
		}
		// An order that names an older mark id is refused even if the empire now has a different
		// active mark.
		if (activePirateMark.Id != order.ActionId)
		{
			Diagnostics.LogWarning(global::Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: The action is no longer valid.", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		if (activePirateMark.HasBeenInterrupted)
		{
			Diagnostics.LogWarning(global::Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: The action has already been interrupted.", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid EmpireIndex");
		Empire empire = this.Game.Empires[order.EmpireIndex];
		Game.AssertNotNull(empire);
		float cancelCost;
		// The failure list is filled by CanEmpireCancelMark and is used here only to format the
		// warning text.
		List<FailureInfo> cancelFailureInfos = new List<FailureInfo>();
		if (!activePirateMark.CanEmpireCancelMark(empire, out cancelCost, cancelFailureInfos))
		{
			Diagnostics.LogWarning(global::Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot cancel the mark: {3}", new object[]
			{
				base.GetType(),
				order.GetType(),
				empire,
				Gui.FormatFailureInfos(cancelFailureInfos, Gui.Rounding.None)
			});
			return false;
		}
		// On success the order leaves this method carrying the cost that CanEmpireCancelMark
		// computed for the cancelling empire.
		order.Cost = cancelCost;
		return true;
	}

	/// <summary>
	/// Checks only that the mission GUID is valid and resolves to some entity in the game entity
	/// repository. It reports every failure with LogError rather than a warning.
	/// </summary>
	private bool CancelFleetMissionPreprocessor(OrderCancelFleetMission order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogError(Order.LogFlags, "The game entity repository cannot be found");
			return false;
		}
		if (!order.MissionGUID.IsValid)
		{
			Diagnostics.LogError(Order.LogFlags, "The mission guid is invalid");
			return false;
		}
		IGameEntity entity;
		if (!service.TryGetValue(order.MissionGUID, out entity))
		{
			Diagnostics.LogError(Order.LogFlags, "The fleet mission game entity #{0} is not in the repository", new object[]
			{
				order.MissionGUID
			});
			return false;
		}
		return true;
	}

	private bool CancelHackingOperationPreprocessor(OrderCancelHackingOperation order)
	{
		IHackingService service = Services.GetService<IHackingService>();
		Game.AssertNotNull(service);
		// The operation is found by its own GUID, so the order does not need to name the empire
		// that owns it.
		HackingOperation hackingOperationByGUID = service.GetHackingOperationByGUID(order.OperationGUID);
		if (hackingOperationByGUID == null)
		{
			Diagnostics.LogWarning(global::Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve HackingOperation#{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.OperationGUID
			});
			return false;
		}
		if (!hackingOperationByGUID.IsCancellable(null))
		{
			Diagnostics.LogWarning(global::Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not cancellable", new object[]
			{
				base.GetType(),
				order.GetType(),
				hackingOperationByGUID
			});
			return false;
		}
		// When the operation does not target an invalid mothership, a cancellation malus program
		// is queued for the operation's owner. That owner is taken from the operation's
		// EmpireIndex, not from the order. The malus order is posted from inside this
		// preprocessor, before it returns true.
		if (!hackingOperationByGUID.IsTargetingInvalidMothership)
		{
			Empire empire = this.Game.Empires[hackingOperationByGUID.EmpireIndex];
			Game.AssertNotNull(empire);
			OrderStartHackingProgram cancellationMalusOrder = new OrderStartHackingProgram(empire.GUID, TimedHackingProgram.OperationCancellationMalusReference, GameEntityGUID.Zero, null);
			empire.PlayerControllers.Server.PostOrder(cancellationMalusOrder);
		}
		return true;
	}

	private bool CancelHackingProgramPreprocessor(OrderCancelHackingProgram order)
	{
		IHackingService service = Services.GetService<IHackingService>();
		Game.AssertNotNull(service);
		HackingProgram hackingProgramByGUID = service.GetHackingProgramByGUID(order.ProgramGUID);
		if (hackingProgramByGUID == null)
		{
			Diagnostics.LogWarning(global::Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve HackingProgram#{2}GUID", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.ProgramGUID
			});
			return false;
		}
		// Force skips the CanBeCancelled check, but the program must still exist in the hacking
		// service.
		if (!order.Force && !hackingProgramByGUID.CanBeCancelled(null))
		{
			Diagnostics.LogWarning(global::Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be cancelled", new object[]
			{
				base.GetType(),
				order.GetType(),
				hackingProgramByGUID
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Needs a valid GUID that resolves to an existing alliance and a non-empty localized name; the
	/// name's content is not checked further.
	/// </summary>
	private bool ChangeAllianceNamePreprocessor(OrderChangeAllianceName order)
	{
		IAllianceRepositoryService service = Services.GetService<IAllianceRepositoryService>();
		if (!order.AllianceGUID.IsValid)
		{
			Game.LogError("Order preprocessor failed because the GUID is not valid.", new object[0]);
			return false;
		}
		Alliance alliance = null;
		if (!service.TryGetAlliance(order.AllianceGUID, out alliance))
		{
			Game.LogError("Order preprocessor failed because the alliance #{0} is not in the repository.", new object[]
			{
				order.AllianceGUID
			});
			return false;
		}
		if (string.IsNullOrEmpty(order.LocalizedName))
		{
			Game.LogError("Order preprocessor failed because the localized name is null or empty.", new object[0]);
			return false;
		}
		return true;
	}

	private bool ChangeDiplomaticContractOptionCountPreprocessor(OrderChangeDiplomaticContractOptionCount order)
	{
		// Options can be added or removed only while the contract is in Negotiation, and the new
		// count must be at least 1.
		Assert(!object.ReferenceEquals(order, null));
		if (!order.ContractGUID.IsValid)
		{
			LogError("Preprocessor failed because the contract GUID is not valid.", new object[0]);
			return false;
		}
		IDiplomaticContractRepositoryService service = Services.GetService<IDiplomaticContractRepositoryService>();
		Assert(service != null);
		DiplomaticContract diplomaticContract;
		if (!service.TryGetValue(order.ContractGUID, out diplomaticContract))
		{
			LogError("Preprocessor failed because the contract #{0} could not be retrieved from repository.", new object[]
			{
				order.ContractGUID
			});
			return false;
		}
		if (diplomaticContract.State != DiplomaticContractState.Negotiation)
		{
			LogError("Preprocessor failed because the contract is no longer editable when not in Negotiation state.", new object[0]);
			return false;
		}
		if (order.OptionCount <= 0)
		{
			LogError("Preprocessor failed because the new option could is set to 0. Minimal value is 1.", new object[0]);
			return false;
		}
		// Asking for the current count is refused with a warning, not an error.
		if (order.OptionCount == diplomaticContract.Options.Count)
		{
			LogWarning("Preprocessor failed because the new option count is equal to the current option count.", new object[0]);
			return false;
		}
		// Shrinking is allowed only when every option that would be dropped has no terms. For
		// example, with 4 options and a new count of 2, indices 2 and 3 are checked, and one
		// non-empty option fails the order. Growing the count skips this loop.
		if (order.OptionCount < diplomaticContract.Options.Count)
		{
			for (int i = order.OptionCount; i < diplomaticContract.Options.Count; i++)
			{
				if (diplomaticContract.Options[i].Terms.Count > 0)
				{
					LogError("Preprocessor failed because the option to remove is not empty.", new object[0]);
					return false;
				}
			}
		}
		return true;
	}
}
