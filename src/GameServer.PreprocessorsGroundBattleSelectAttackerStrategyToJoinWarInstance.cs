/*
 * Server-side preprocessors check incoming orders before they are processed: each one returns true
 * to let its order through and false to reject it. Most failures also log a reason. Each looks up
 * the entities it needs by GUID from repository services obtained through Services. Several do
 * more than check: the strategy preprocessors store the chosen strategy on the battle at once,
 * setup may set a deadline and changes the battle's state, and joining an alliance generates
 * war-merge orders, posts them through the "server" player controller and writes the war instances
 * to destroy back onto the order.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, Cyrotor.Unity.Framework.IService, IRepositoryService<ServerEncounter>, System.Collections.Generic.IEnumerable<ServerEncounter>, System.Collections.IEnumerable, IGameInterface, System.IDisposable
{
	/// <summary>
	/// Resolves the battle, then applies the attacker strategy immediately, so a true result means
	/// the battle's state has already changed before the order itself runs.
	/// </summary>
	private bool GroundBattleSelectAttackerStrategyPreprocessor(OrderGroundBattleSelectAttackerStrategy order)
	{
		// An invalid GUID is rejected before any service lookup, and without a log entry.
		if (!order.GroundBattleGUID.IsValid)
		{
			return false;
		}
		IServerGroundBattleRepositoryService service = Services.GetService<IServerGroundBattleRepositoryService>();
		global::Game.AssertNotNull(service);
		ServerGroundBattle serverGroundBattle;
		if (!service.TryGetValue(order.GroundBattleGUID, out serverGroundBattle))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ServerGroundBattle#{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.GroundBattleGUID
			});
			return false;
		}
		// A false from SetAttackerStrategy is the only signal that the strategy name was refused,
		// and it rejects the order.
		if (!serverGroundBattle.SetAttackerStrategy(order.AttackerStrategyName))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Failed to set the strategy", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.GroundBattleGUID
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Same sequence as the attacker version (GUID check, battle lookup, apply strategy), applied
	/// to the defender side.
	/// </summary>
	private bool GroundBattleSelectDefenderStrategyPreprocessor(OrderGroundBattleSelectDefenderStrategy order)
	{
		if (!order.GroundBattleGUID.IsValid)
		{
			return false;
		}
		IServerGroundBattleRepositoryService service = Services.GetService<IServerGroundBattleRepositoryService>();
		global::Game.AssertNotNull(service);
		ServerGroundBattle serverGroundBattle;
		if (!service.TryGetValue(order.GroundBattleGUID, out serverGroundBattle))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ServerGroundBattle#{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.GroundBattleGUID
			});
			return false;
		}
		// As with the attacker, the defender strategy is stored on the battle here, during
		// preprocessing.
		if (!serverGroundBattle.SetDefenderStrategy(order.DefenderStrategyName))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Failed to set the strategy", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.GroundBattleGUID
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Prepares a ground battle to start: it may stamp a deadline on the order and then moves the
	/// battle into the state that waits for both sides' strategies.
	/// </summary>
	private bool GroundBattleSetupPreprocessor(OrderGroundBattleSetup order)
	{
		if (!order.GroundBattleGUID.IsValid)
		{
			return false;
		}
		IServerGroundBattleRepositoryService service = Services.GetService<IServerGroundBattleRepositoryService>();
		global::Game.AssertNotNull(service);
		ServerGroundBattle serverGroundBattle;
		if (!service.TryGetValue(order.GroundBattleGUID, out serverGroundBattle))
		{
			// Unlike the strategy preprocessors, an unknown battle is rejected here without a
			// warning.
			return false;
		}
		ISessionService lobbySessionService = Services.GetService<ISessionService>();
		// With no session service or no session, SetupTimeLimit is left as the order carried it
		// and setup still proceeds.
		if (lobbySessionService != null && lobbySessionService.Session != null)
		{
			bool isBattleAutoStartTimerEnabled = lobbySessionService.Session.GetLobbyData<bool>(LobbyData.GameSettings.BattleAutoStartTimer, false);
			if (isBattleAutoStartTimerEnabled)
			{
				// The limit is absolute game time, not a duration: with Game.Time at 120 and a
				// configured duration of 30, SetupTimeLimit becomes 150. If the duration setting
				// is absent, the 0f default makes the deadline the current time.
				order.SetupTimeLimit = global::Game.Time + lobbySessionService.Session.GetLobbyData<float>(LobbyData.GameSettings.BattleAutoStartTimerDuration, 0f);
			}
		}
		// Every successful setup ends with this state change, posted after any deadline has been
		// written onto the order.
		serverGroundBattle.PostStateChange(typeof(ServerGroundBattleState_WaitForStrategies), new object[0]);
		return true;
	}

	/// <summary>
	/// Checks only and changes nothing; the first fleet that fails any check rejects the whole
	/// order, so one bad GUID blocks healing for all listed fleets.
	/// </summary>
	private bool HealFleetsPreprocessor(OrderHealFleets order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogError((Diagnostics.Flags)128, "The game entity repository cannot be found");
			return false;
		}
		// Both a null array and an empty one are rejected, so the order must name at least one
		// fleet.
		if (order.FleetGUIDs == null || order.FleetGUIDs.Length == 0)
		{
			Diagnostics.LogError((Diagnostics.Flags)128, "There are no fleets to heal");
			return false;
		}
		for (int i = 0; i < order.FleetGUIDs.Length; i++)
		{
			GameEntityGUID gameEntityGUID = order.FleetGUIDs[i];
			if (!gameEntityGUID.IsValid)
			{
				Diagnostics.LogError((Diagnostics.Flags)128, "The fleet GUID is invalid");
				return false;
			}
			IGameEntity gameEntity;
			if (!service.TryGetValue(gameEntityGUID, out gameEntity))
			{
				Diagnostics.LogError((Diagnostics.Flags)128, "The fleet could not be found in the repository");
				return false;
			}
			// An entity can exist in the repository without being a fleet, so the type is checked
			// separately from the lookup.
			Fleet fleet = gameEntity as Fleet;
			if (fleet == null)
			{
				Diagnostics.LogError((Diagnostics.Flags)128, "The entity with GUID {0} is not a fleet", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			Empire empire = fleet.Empire;
			if (empire == null)
			{
				Diagnostics.LogError((Diagnostics.Flags)128, "The fleet has no empire", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
			if (agency == null)
			{
				Diagnostics.LogError((Diagnostics.Flags)128, "The empire has not defense department", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			// The fleet must appear in its own empire's defense department, tying it to the empire
			// that owns it.
			if (!agency.Fleets.Contains(fleet))
			{
				Diagnostics.LogError((Diagnostics.Flags)128, "The fleet is not in the defense department", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// An empty index array passes, because the loop never runs; only null arrays and null message
	/// references are rejected up front.
	/// </summary>
	private bool InformEmpiresPreprocessor(OrderInformEmpires order)
	{
		if (order.EmpireIndexes == null)
		{
			global::Game.LogError("Order preprocessor failed because the Empire indexes array is null.", new object[0]);
			return false;
		}
		if (order.MessageReference == null)
		{
			global::Game.LogError("Order preprocessor failed because the Message Reference is null.", new object[0]);
			return false;
		}
		for (int i = 0; i < order.EmpireIndexes.Length; i++)
		{
			// Indexes must fall in [0, Empires.Length): with four empires, 0 to 3 pass and 4 or -1
			// rejects the whole order.
			if (order.EmpireIndexes[i] < 0 || order.EmpireIndexes[i] >= this.Game.Empires.Length)
			{
				global::Game.LogError("Order preprocessor failed because one of the Empire indexes is not valid.", new object[0]);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Validates the join, then computes the merged war state of the joining empire and its new
	/// allies, and posts the resulting orders before returning.
	/// </summary>
	private bool JoinAlliancePreprocessor(OrderJoinAlliance order)
	{
		if (!order.GUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Alliance GUID is invalid", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		IAllianceRepositoryService service = Services.GetService<IAllianceRepositoryService>();
		Alliance targetAlliance = null;
		if (!service.TryGetAlliance(order.GUID, out targetAlliance))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve Alliance #{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.GUID
			});
			return false;
		}
		// A full alliance rejects: with MaxEmpireCount 3 and EmpireCount 3, the join fails.
		if (targetAlliance.EmpireCount >= targetAlliance.MaxEmpireCount)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Alliance is full (maximum {2} empires)", new object[]
			{
				base.GetType(),
				order.GetType(),
				targetAlliance.MaxEmpireCount
			});
			return false;
		}
		Empire empire = null;
		// An out-of-range EmpireIndex throws on the array access; the bare catch turns that, or
		// any other exception here, into a rejection.
		try
		{
			empire = this.Game.Empires[order.EmpireIndex];
		}
		catch
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid EmpireIndex {2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.EmpireIndex
			});
			return false;
		}
		// Membership in any alliance is logged as an error rather than a warning, and it blocks
		// joining a second one.
		Alliance existingAlliance = service.FindAllianceOf(empire);
		if (existingAlliance != null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor critically failed: {2} is already in an alliance.", new object[]
			{
				base.GetType(),
				order.GetType(),
				empire
			});
			return false;
		}
		if (targetAlliance.Contains(empire))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is already in {3}", new object[]
			{
				base.GetType(),
				order.GetType(),
				empire,
				targetAlliance
			});
			return false;
		}
		// The array holds the joiner first and then each current member: joiner 1 with members 2
		// and 5 gives [1, 2, 5]. Its size assumes that enumerating the alliance yields exactly
		// EmpireCount entries.
		int[] mergingEmpireIndices = new int[targetAlliance.EmpireCount + 1];
		int nextEmpireSlot = 0;
		mergingEmpireIndices[nextEmpireSlot++] = order.EmpireIndex;
		foreach (AllianceEmpire allianceEmpire in targetAlliance)
		{
			mergingEmpireIndices[nextEmpireSlot++] = allianceEmpire.Empire.Index;
		}
		Queue<global::Cyrotor.Unity.Game.Orders.Order> queue = new Queue<global::Cyrotor.Unity.Game.Orders.Order>();
		List<GameEntityGUID> warInstancesToDestroy = new List<GameEntityGUID>();
		// The helper fills the queue with orders and the list with war instance GUIDs; on failure
		// nothing has been posted yet, so rejecting here leaves no partial merge.
		if (!WarInstanceHelper.GenerateMergeWarsOrders(mergingEmpireIndices, queue, warInstancesToDestroy))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Wars failed to merge", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		// The war instances to destroy are written back onto the order, so the order carries them
		// on from preprocessing.
		order.WarInstancesToDestroyGUIDs = warInstancesToDestroy.ToArray();
		IPlayerControllerRepositoryService service2 = Services.GetService<IPlayerControllerRepositoryService>();
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = service2 as IPlayerControllerRepositoryControl;
		PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
		base.AssertNotNull(playerControllerById);
		// Queued orders are posted in the order the helper produced them, and this happens before
		// the join order itself is accepted.
		while (queue.Count > 0)
		{
			playerControllerById.PostOrder(queue.Dequeue());
		}
		return true;
	}

	/// <summary>
	/// Checks every contender entry against the encounter's current groups and changes nothing.
	/// </summary>
	private bool JoinEncounterPreprocessor(OrderJoinEncounter order)
	{
		IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogError((Diagnostics.Flags)128, "The game entity repository cannot be found");
			return false;
		}
		if (!order.EncounterGUID.IsValid)
		{
			Diagnostics.LogError((Diagnostics.Flags)128, "The encounter GUID is not valid");
			return false;
		}
		Encounter encounter = null;
		if (!service.TryGetValue(order.EncounterGUID, out encounter))
		{
			Diagnostics.LogError((Diagnostics.Flags)128, "The encounter with GUID {0} is not registered", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		// An empty ContendersData list passes with no checks.
		for (int i = 0; i < order.ContendersData.Count; i++)
		{
			OrderJoinEncounter.EncounterContenderJoinData encounterContenderJoinData = order.ContendersData[i];
			// With two groups, only indexes 0 and 1 are accepted.
			if (0 > encounterContenderJoinData.GroupIndex || encounterContenderJoinData.GroupIndex >= encounter.Groups.Length)
			{
				Diagnostics.LogError((Diagnostics.Flags)128, "The group index {0} is not valid", new object[]
				{
					encounterContenderJoinData.GroupIndex
				});
				return false;
			}
			EncounterGroup encounterGroup = encounter.Groups[encounterContenderJoinData.GroupIndex];
			// A role of 0 is rejected only when the group already has a leader. Entries in the
			// same order are checked against the existing group, not against each other.
			if (encounterContenderJoinData.Role == 0 && encounterGroup.Leader != null)
			{
				Diagnostics.LogError((Diagnostics.Flags)128, "The group {0} has already a contender flagged as leader", new object[]
				{
					encounterContenderJoinData.GroupIndex
				});
				return false;
			}
			// An empire may appear only once per group, though it is not barred from other groups.
			if (encounterGroup.GetContenderByEmpireIndex(encounterContenderJoinData.EmpireIndex) != null)
			{
				Diagnostics.LogError((Diagnostics.Flags)128, "The empire {0} is already taking part in the group {1}", new object[]
				{
					encounterContenderJoinData.EmpireIndex,
					encounterContenderJoinData.GroupIndex
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks that the empire can be added to the war instance under the requested role, and
	/// changes nothing.
	/// </summary>
	private bool JoinWarInstancePreprocessor(OrderJoinWarInstance order)
	{
		if (!order.WarInstanceGUID.IsValid)
		{
			global::Game.LogError("Order preprocessor failed because the provided war instance GUID #{0} is not valid.", new object[]
			{
				order.WarInstanceGUID
			});
			return false;
		}
		IDiplomaticWarRepositoryService service = Services.GetService<IDiplomaticWarRepositoryService>();
		WarInstance warInstance = null;
		if (!service.TryGetWarInstance(order.WarInstanceGUID, out warInstance))
		{
			global::Game.LogError("Order preprocessor failed because the war instance #{0} could not be found in the repository.", new object[]
			{
				order.WarInstanceGUID
			});
			return false;
		}
		// A role of 0 counts as unset here and is refused before the war group lookup.
		if (order.Role == 0)
		{
			global::Game.LogError("Order preprocessor failed because role is not set.", new object[0]);
			return false;
		}
		// The role must map to an existing war group in this instance.
		WarGroup warGroup = warInstance.GetWarGroup(order.Role);
		if (warGroup == null)
		{
			global::Game.LogError("Order preprocessor failed because there is no war group corresponding to role '{0}'.", new object[]
			{
				order.Role
			});
			return false;
		}
		Empire empire = null;
		try
		{
			// A bad EmpireDescriptor index, or any exception during the lookup, is caught and
			// turned into a rejection.
			empire = this.Game.Empires[order.EmpireDescriptor.EmpireIndex];
		}
		catch
		{
			global::Game.LogError("Order preprocessor failed because the empire could not be retrieved.", new object[0]);
			return false;
		}
		// Any membership in the instance blocks the join, whatever group the empire is already in,
		// and it is logged only as a warning.
		if (warInstance.Contains(empire))
		{
			global::Game.LogWarning("Preprocessor failed because the WarInstance#{0} already contains Empire#{1}", new object[]
			{
				warInstance.GUID,
				empire.Index
			});
			return false;
		}
		return true;
	}
}
