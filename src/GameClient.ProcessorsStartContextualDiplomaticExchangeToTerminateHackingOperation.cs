/*
 * Order processors for a game client that check each incoming order against the game's empires,
 * entity repository and definition databases, then pass the resolved objects to the matching game
 * service. Each method is an enumerator that only ever uses yield break, so it runs to completion
 * on its first MoveNext and produces no values. The checks run in a fixed order, and the first one
 * that fails stops the method, so a service call happens only after every lookup before it has
 * succeeded. Most failures are logged with the processor type and order type. The encounter-setup
 * processor instead returns silently, and the faction processor logs through Game.LogError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	private System.Collections.IEnumerator StartContextualDiplomaticExchangeProcessor(OrderStartContextualDiplomaticExchange order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		// The index is range-checked against Empires.Length before it is used, so a negative or
		// too-large index logs and stops instead of throwing. The same check is repeated for the
		// second empire.
		if (order.FirstEmpireIndex < 0 || order.FirstEmpireIndex >= base.Game.Empires.Length)
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Invalid FirstEmpireIndex {2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.FirstEmpireIndex
			});
			yield break;
		}
		Empire firstEmpire = base.Game.Empires[order.FirstEmpireIndex];
		if (order.SecondEmpireIndex < 0 || order.SecondEmpireIndex >= base.Game.Empires.Length)
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Invalid SecondEmpireIndex {2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.SecondEmpireIndex
			});
			yield break;
		}
		Empire secondEmpire = base.Game.Empires[order.SecondEmpireIndex];
		IDatabase<ContextualDiplomaticTermDefinition> database = Databases.GetDatabase<ContextualDiplomaticTermDefinition>();
		Game.AssertNotNull(database);
		if (!database.TryGetValue(order.DefinitionName, out var termDefinition))
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve ContextualDiplomaticTermDefinition {2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.DefinitionName
			});
			yield break;
		}
		// The context entity is optional. An invalid ContextGUID leaves it null and the exchange
		// still starts. Only a GUID that is valid but cannot be found in the repository aborts the
		// order.
		IGameEntity contextEntity = null;
		if (order.ContextGUID.IsValid && !gameEntityRepositoryService.TryGetValue(order.ContextGUID, out contextEntity))
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity {2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.ContextGUID
			});
			yield break;
		}
		IContextualDiplomacyService service = Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(service);
		// The order's own GUID becomes the exchange identifier. The mood override and dynamic
		// contexts are passed through unchanged.
		service.StartExchange(order.GUID, firstEmpire, secondEmpire, termDefinition, contextEntity, order.MoodMessageOverride, order.DynamicContexts);
	}

	private System.Collections.IEnumerator StartHackingOperationProcessor(OrderStartHackingOperation order)
	{
		IHackingService hackingService = Services.GetService<IHackingService>();
		Game.AssertNotNull(hackingService);
		// Availability is checked first, so no repository lookups happen when hacking is off for
		// the game.
		if (!hackingService.IsHackingAvailable)
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Hacking is not available in this game", new object[2]
			{
				base.GetType(),
				order.GetType()
			});
			yield break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		// The start and target are looked up through the typed TryGetValue overloads, as
		// IHackingOperationStart and IHackingOperationTarget respectively. Either lookup failing
		// stops the order before the service is touched.
		if (!gameEntityRepositoryService.TryGetValue<IHackingOperationStart>(order.StartGUID, out var operationStart))
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity (IHackingOperationStart) #{2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.StartGUID
			});
			yield break;
		}
		if (!gameEntityRepositoryService.TryGetValue<IHackingOperationTarget>(order.TargetGUID, out var operationTarget))
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity (IHackingOperationTarget) #{2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.TargetGUID
			});
			yield break;
		}
		// The operation GUID comes from the order rather than being generated here. Node positions
		// and the traced operation GUID are forwarded as given.
		HackingOperation hackingOperation = hackingService.StartHackingOperation(order.HackingOperationGUID, operationStart, operationTarget, order.NodePositions, order.TracedOperationGUID);
		Game.AssertNotNull(hackingOperation);
	}

	private System.Collections.IEnumerator StartHackingProgramProcessor(OrderStartHackingProgram order)
	{
		IHackingService hackingService = Services.GetService<IHackingService>();
		Game.AssertNotNull(hackingService);
		if (!hackingService.IsHackingAvailable)
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Hacking is not available in this game", new object[2]
			{
				base.GetType(),
				order.GetType()
			});
			yield break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		// Unlike the other processors, which pick an empire by index, this one finds the
		// initiating empire by GUID in the entity repository.
		if (!gameEntityRepositoryService.TryGetValue<Empire>(order.InitiatorGUID, out var initiator))
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity (Empire) #{2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.InitiatorGUID
			});
			yield break;
		}
		IDatabase<HackingProgramDefinition> database = Databases.GetDatabase<HackingProgramDefinition>();
		Game.AssertNotNull(database);
		if (!database.TryGetValue(order.DefinitionName, out var programDefinition))
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve Definition #{2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.DefinitionName
			});
			yield break;
		}
		IHackingProgramTarget programTarget = null;
		// A target is only looked up when the definition's TargetType is nonzero. When TargetType
		// is zero, programTarget stays null and TargetGUID is ignored.
		if (programDefinition.TargetType != 0 && !gameEntityRepositoryService.TryGetValue<IHackingProgramTarget>(order.TargetGUID, out programTarget))
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity (IHackingProgramTarget) #{2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.TargetGUID
			});
			yield break;
		}
		// CanBeLaunched fills this list with the reasons the launch is refused, and the list is
		// only read when the launch is refused.
		List<FailureInfo> launchFailures = new List<FailureInfo>();
		if (!programDefinition.CanBeLaunched(initiator, programTarget, order.Context, checkContext: true, launchFailures))
		{
			StringBuilder stringBuilder = new StringBuilder();
			// Builds a comma-separated list of the failures: with three entries A, B and C, the
			// separator is added after A and B but not after C, giving "A, B, C".
			for (int i = 0; i < launchFailures.Count; i++)
			{
				stringBuilder.Append(launchFailures[i]);
				if (i < launchFailures.Count - 1)
				{
					stringBuilder.Append(", ");
				}
			}
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Cannot launch the program (failure flags: {2})", new object[3]
			{
				base.GetType(),
				order.GetType(),
				stringBuilder
			});
			yield break;
		}
		// The program GUID is checked only after all launch conditions pass. When it is invalid,
		// the error is logged and nothing starts. No yield break is needed here because this is
		// the last step.
		if (!order.HackingProgramGUID.IsValid)
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Failed to generate GUID", new object[2]
			{
				base.GetType(),
				order.GetType()
			});
		}
		else
		{
			hackingService.StartHackingProgram(order.HackingProgramGUID, programDefinition, initiator, programTarget, order.Context);
		}
	}

	private System.Collections.IEnumerator StartMarketplaceEventProcessor(OrderStartMarketplaceEvent order)
	{
		IDatabase<MarketplaceEventDefinition> database = Databases.GetDatabase<MarketplaceEventDefinition>();
		Game.AssertNotNull(database);
		if (!database.TryGetValue(order.EventName, out var eventDefinition))
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve MarketplaceEventDefinition {2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.EventName
			});
			yield break;
		}
		ITradingManagementService service = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(service);
		// The definition resolved by EventName and the order's Duration are the only inputs to the
		// trading service.
		service.StartMarketplaceEvent(eventDefinition, order.Duration);
	}

	private System.Collections.IEnumerator StartMinigameProcessor(OrderStartMinigame order)
	{
		// The GUID, the name and the node positions are all checked before the database lookup,
		// each with its own error message.
		if (!order.MinigameGUID.IsValid)
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Invalid MinigameGUID", new object[2]
			{
				base.GetType(),
				order.GetType()
			});
			yield break;
		}
		// StaticString.IsNullOrEmpty rejects both a null and an empty name, so the database is
		// never queried with either.
		if (StaticString.IsNullOrEmpty(order.DefinitionName))
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Invalid DefinitionName", new object[2]
			{
				base.GetType(),
				order.GetType()
			});
			yield break;
		}
		if (order.NodePositions == null)
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Invalid NodePositions", new object[2]
			{
				base.GetType(),
				order.GetType()
			});
			yield break;
		}
		IDatabase<MinigameDefinition> database = Databases.GetDatabase<MinigameDefinition>();
		Game.AssertNotNull(database);
		if (!database.TryGetValue(order.DefinitionName, out var minigameDefinition))
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve MinigameDefinition {2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.DefinitionName
			});
			yield break;
		}
		IMinigamesManagementService service = Services.GetService<IMinigamesManagementService>();
		Game.AssertNotNull(service);
		service.StartMinigame(order.MinigameGUID, minigameDefinition, order.NodePositions);
	}

	private System.Collections.IEnumerator SubmitEncounterGroupSetupProcessor(OrderSubmitEncounterGroupSetup order)
	{
		// Every failed check in this processor returns without logging, so a rejected setup leaves
		// no trace.
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		if (encounterRepositoryService == null)
		{
			yield break;
		}
		if (!order.EncounterGUID.IsValid)
		{
			yield break;
		}
		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
		{
			yield break;
		}
		// The group index must lie in 0 to Length minus one. For example, with two groups only
		// indices 0 and 1 pass.
		if (0 > order.GroupIndex || order.GroupIndex >= encounter.Groups.Length)
		{
			yield break;
		}
		if (order.GroupSetup == null)
		{
			yield break;
		}
		EncounterGroup encounterGroup = encounter.Groups[order.GroupIndex];
		// Once a group's setup has been validated, later submissions for that group are ignored.
		if (encounterGroup.HasSetupBeenValidated)
		{
			yield break;
		}
		// Affordability of the chosen play is checked for both the initial and the final setup
		// before either is stored.
		if (!encounterGroup.CanAffordPlay(order.GroupSetup.PlayDefinition))
		{
			yield break;
		}
		// An initial setup is only stored. A final setup is stored and then parsed against the
		// encounter, with SetFinalSetup running before ParseSetup.
		if (order.IsInitialSetup)
		{
			encounterGroup.SetInitialSetup(order.GroupSetup);
			yield break;
		}
		encounterGroup.SetFinalSetup(order.GroupSetup);
		encounterGroup.ParseSetup(order.GroupSetup, encounter);
	}

	private System.Collections.IEnumerator SwitchFactionProcessor(OrderSwitchFaction order)
	{
		if (StaticString.IsNullOrEmpty(order.FactionName))
		{
			Game.LogError("Order processor failed because the FactionName is not valid.");
			yield break;
		}
		// The faction name is checked before the empire index. Both failures log a fixed message
		// without the offending value.
		if (order.EmpireIndex < 0 || order.EmpireIndex >= base.Game.Empires.Length)
		{
			Game.LogError("Order processor failed because the EmpireIndex is not valid.");
			yield break;
		}
		// The switch is always made with isNarrative set to true.
		base.Game.Empires[order.EmpireIndex].SwitchFaction(order.FactionName, isNarrative: true);
	}

	private System.Collections.IEnumerator TerminateHackingOperationProcessor(OrderTerminateHackingOperation order)
	{
		IHackingService hackingService = Services.GetService<IHackingService>();
		Game.AssertNotNull(hackingService);
		// A null result is treated as "not found", and nothing is terminated in that case.
		HackingOperation hackingOperationByGUID = hackingService.GetHackingOperationByGUID(order.OperationGUID);
		if (hackingOperationByGUID == null)
		{
			Diagnostics.LogError(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve HackingOperation#{2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.OperationGUID
			});
			yield break;
		}
		hackingService.TerminateHackingOperation(hackingOperationByGUID);
	}
}
