/*
 * These preprocessors check and complete orders before they run. Each returns false after logging
 * when the order cannot go ahead, and returns true after writing server-side values onto the
 * order. Quest completion gets the current turn. Alliance creation checks every listed empire,
 * assigns a GUID and a GUI element name, and posts war-merge orders through the "server" player
 * controller. Encounter creation checks the attacker, defender and orbit entities, picks an arena
 * and registers a new ServerEncounter in this repository. Coordination requests and diplomatic
 * contracts get freshly generated GUIDs.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, Cyrotor.Unity.Framework.IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, System.Collections.IEnumerable, IGameInterface, IDisposable
{
	/// <summary>
	/// Stamps the order with the end-turn service's current turn and never rejects it.
	/// </summary>
	private bool CompleteQuestPreprocessor(OrderCompleteQuest order)
	{
		IEndTurnService service = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
		order.Turn = service.Turn;
		return true;
	}

	/// <summary>
	/// Each listed index must be in range, must refer to a MajorEmpire and must belong to no
	/// alliance yet. The first index that fails any of these rejects the whole order. The
	/// alliance-wide limits are checked only after every index has passed.
	/// </summary>
	private bool CreateAlliancePreprocessor(OrderCreateAlliance order)
	{
		IAllianceRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
		global::Game.AssertNotNull(order.EmpireIndices);
		for (int i = 0; i < order.EmpireIndices.Length; i++)
		{
			// The index is checked against EmpiresCount before Empires is indexed, so a bad value
			// is logged and rejected instead of throwing.
			if (order.EmpireIndices[i] < 0 || order.EmpireIndices[i] >= this.Game.EmpiresCount)
			{
				Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid empire index {2}", new object[]
				{
					base.GetType(),
					order.GetType(),
					order.EmpireIndices[i]
				});
				return false;
			}
			// The `as` cast gives null for any empire that is not a MajorEmpire, and the next
			// check turns that into a rejection.
			MajorEmpire majorEmpire = this.Game.Empires[order.EmpireIndices[i]] as MajorEmpire;
			if (majorEmpire == null)
			{
				Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a MajorEmpire.", new object[]
				{
					base.GetType(),
					order.GetType(),
					majorEmpire
				});
				return false;
			}
			Alliance alliance = service.FindAllianceOf(majorEmpire);
			if (alliance != null)
			{
				Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor critically failed: {2} is already in an alliance.", new object[]
				{
					base.GetType(),
					order.GetType(),
					majorEmpire
				});
				return false;
			}
		}
		IGameEntityRepositoryService allianceEntityRepository = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		// These limits apply to the order as a whole. For example, with MaxEmpiresPerAlliance at
		// 3, an order listing four indices fails the second check.
		if (!service.CanCreateAlliance)
		{
			global::Game.LogError("Order preprocessor failed because the alliance could not be created.", new object[0]);
			return false;
		}
		if (order.EmpireIndices.Length > service.MaxEmpiresPerAlliance)
		{
			global::Game.LogError("Order preprocessor failed because the number of empires overcomes the alliance max size.", new object[0]);
			return false;
		}
		GameEntityGUID gameEntityGUID = allianceEntityRepository.GenerateGUID();
		if (!gameEntityGUID.IsValid)
		{
			global::Game.LogError("Order preprocessor failed because it could not generate a valid GUID.", new object[0]);
			return false;
		}
		// The GUID and GUI element name are written onto the order as they are obtained. A later
		// failure therefore leaves them set on the rejected order.
		order.GUID = gameEntityGUID;
		StaticString allianceGuiElement = service.GetAllianceGuiElement();
		if (StaticString.IsNullOrEmpty(allianceGuiElement))
		{
			LogError("Could not generate a name for alliance.", new object[0]);
			return false;
		}
		order.AllianceGuiElementName = allianceGuiElement;
		// GenerateMergeWarsOrders fills both collections. The queue receives merge orders to post,
		// and the list receives the GUIDs of the war instances that the alliance order will
		// destroy.
		Queue<Cyrotor.Unity.Game.Orders.Order> queue = new Queue<Cyrotor.Unity.Game.Orders.Order>();
		List<GameEntityGUID> list = new List<GameEntityGUID>();
		if (!WarInstanceHelper.GenerateMergeWarsOrders(order.EmpireIndices, queue, list))
		{
			LogError("Order preprocessor failed because it could not merge wars properly", new object[0]);
			return false;
		}
		order.WarInstancesToDestroyGUIDs = list.ToArray();
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = (IPlayerControllerRepositoryControl)Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
		PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
		AssertNotNull(playerControllerById);
		// Merge orders are posted only here, after every check has passed, so a rejected alliance
		// order posts none. They go out in queue order on behalf of the controller with id
		// "server".
		while (queue.Count > 0)
		{
			playerControllerById.PostOrder(queue.Dequeue());
		}
		return true;
	}

	/// <summary>
	/// The checks run in this order: the repository exists, the three GUIDs are valid and
	/// registered, the attacker is a Garrison, and the defender is a Fleet. Then neither side may
	/// be destroyed or empty. Only after all of that are the encounter GUID and arena settled.
	/// </summary>
	private bool CreateAndInitEncounterPreprocessor(OrderCreateAndInitEncounter order)
	{
		IGameEntityRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		if (service == null)
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The game entity repository cannot be found", new object[0]);
			return false;
		}
		if (!order.AttackerGUID.IsValid)
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The attacker GUID is not valid", new object[0]);
			return false;
		}
		if (!order.DefenderGUID.IsValid)
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The defender GUID is not valid", new object[0]);
			return false;
		}
		if (!order.OrbitGUID.IsValid)
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The orbit GUID is not valid", new object[0]);
			return false;
		}
		IGameEntity attackerEntity = null;
		if (!service.TryGetValue(order.AttackerGUID, out attackerEntity))
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The attacking game entity with GUID {0} is not registered", new object[]
			{
				order.AttackerGUID
			});
			return false;
		}
		IGameEntity defenderEntity = null;
		if (!service.TryGetValue(order.DefenderGUID, out defenderEntity))
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The defending game entity with GUID {0} is not registered", new object[]
			{
				order.DefenderGUID
			});
			return false;
		}
		IGameEntity orbitEntity = null;
		if (!service.TryGetValue(order.OrbitGUID, out orbitEntity))
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The orbit game entity with GUID {0} is not registered", new object[]
			{
				order.OrbitGUID
			});
			return false;
		}
		if (!(attackerEntity is Garrison))
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The attacking game entity is not a garrison ({0})", new object[]
			{
				attackerEntity.GetType()
			});
			return false;
		}
		if (!(defenderEntity is Fleet))
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The defending game entity is not a Fleet ({0})", new object[]
			{
				defenderEntity.GetType()
			});
			return false;
		}
		Garrison garrison = attackerEntity as Garrison;
		// IsDestroyed is read only through Fleet, so an attacking garrison that is not a fleet
		// skips this check.
		if (garrison is Fleet && ((Fleet)garrison).IsDestroyed)
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The attacking garrison is destroyed", new object[0]);
			return false;
		}
		Fleet fleet = defenderEntity as Fleet;
		if (fleet.IsDestroyed)
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The defending garrison is destroyed", new object[0]);
			return false;
		}
		if (garrison.IsEmpty)
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The attacking garrison is empty", new object[0]);
			return false;
		}
		if (fleet.IsEmpty)
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The defending garrison is empty", new object[0]);
			return false;
		}
		// An order without a valid encounter GUID gets a new one. A GUID the order already carries
		// is kept, but it must not match an encounter already registered here.
		if (!order.EncounterGUID.IsValid)
		{
			order.EncounterGUID = service.GenerateGUID();
		}
		ServerEncounter serverEncounter = null;
		// The lookup is this class's own encounter repository, not the entity repository used
		// above.
		if (this.TryGetValue(order.EncounterGUID, out serverEncounter))
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "A server encounter with the GUID {0} is already registered", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		GameNode orbit = orbitEntity as GameNode;
		if (orbit == null)
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "The orbit game entity is not a game node ({0})", new object[]
			{
				orbitEntity.GetType()
			});
			return false;
		}
		// SelectArena chooses the arena from the orbit node, and null means the orbit has no
		// usable arena. Only the arena's name travels on the order.
		EncounterArenaDefinition encounterArenaDefinition = SelectArena(orbit);
		if (encounterArenaDefinition == null)
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.CommandExecution, "There is no valid arena for the given orbit.", new object[0]);
			return false;
		}
		order.EncounterArenaDefinitionName = encounterArenaDefinition.Name;
		serverEncounter = new ServerEncounter(order.EncounterGUID);
		Cyrotor.Unity.Session.ISessionService battleSessionService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Session.ISessionService>();
		// The auto-start timer is optional. Without a session, or with the lobby setting off,
		// SetupTimeLimit keeps whatever value the order already held. For example, Game.Time 120
		// with a duration of 30 gives a limit of 150.
		if (battleSessionService != null && battleSessionService.Session != null)
		{
			bool battleAutoStartTimerEnabled = battleSessionService.Session.GetLobbyData<bool>(LobbyData.GameSettings.BattleAutoStartTimer, false);
			if (battleAutoStartTimerEnabled)
			{
				order.SetupTimeLimit = global::Game.Time + battleSessionService.Session.GetLobbyData<float>(LobbyData.GameSettings.BattleAutoStartTimerDuration, 0f);
			}
		}
		// Registration is the last step, so every rejection above leaves no encounter behind in
		// the repository.
		this.Register(serverEncounter);
		return true;
	}

	private bool CreateCoordinationRequestPreprocessor(OrderCreateCoordinationRequest order)
	{
		IGameEntityRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(service);
		// Unlike the encounter GUID, any GUID already on the order is replaced without condition.
		order.CoordinationRequestGUID = service.GenerateGUID();
		if (!order.CoordinationRequestGUID.IsValid)
		{
			Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not generate valid GUID", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		return true;
	}

	private bool CreateDiplomaticContractPreprocessor(OrderCreateDiplomaticContract order)
	{
		// Both indices are bounded by Empires.Length before either array access. One bad index
		// rejects the order with an error rather than a warning.
		if (order.EmpireWhichInitiatedIndex < 0 || order.EmpireWhichInitiatedIndex >= this.Game.Empires.Length || order.EmpireWhichReceivesIndex < 0 || order.EmpireWhichReceivesIndex >= this.Game.Empires.Length)
		{
			Cyrotor.Diagnostics.LogError("Invalid empires index.");
			return false;
		}
		Empire initiatorEmpire = this.Game.Empires[order.EmpireWhichInitiatedIndex];
		Empire receiverEmpire = this.Game.Empires[order.EmpireWhichReceivesIndex];
		// The order is rejected if either side has been eliminated, whichever role it plays.
		if (initiatorEmpire.HasBeenEliminated || receiverEmpire.HasBeenEliminated)
		{
			Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: One of the empires has been eliminated.", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		IDiplomaticContractRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IDiplomaticContractRepositoryService>();
		global::Game.AssertNotNull(service);
		DiplomaticContract diplomaticContract;
		// Only one active contract may exist per pair of empires. The contract found here serves
		// only as proof of that and is otherwise unused.
		if (service.TryGetActiveDiplomaticContract(initiatorEmpire, receiverEmpire, out diplomaticContract))
		{
			Cyrotor.Diagnostics.LogWarning("Can't create a new contract between {0} and {1} because an active contract already exist.", new object[]
			{
				initiatorEmpire,
				receiverEmpire
			});
			return false;
		}
		IGameEntityRepositoryService contractEntityRepository = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		// The contract GUID is assigned only after every check has passed.
		order.ContractGUID = contractEntityRepository.GenerateGUID();
		return true;
	}
}
