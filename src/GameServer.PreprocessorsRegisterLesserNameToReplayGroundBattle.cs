/*
 * Validates game orders on the server before they run. Each preprocessor takes one order type,
 * fetches the repository, database or service it needs, and checks the GUIDs, names or indices the
 * order carries. It returns false at the first failed check, usually after logging a warning or
 * error, and true otherwise. Most checks only read state. The encounter-replay check also
 * generates a new GUID and posts two follow-up orders to the existing server encounter. The
 * ground-battle check calls the battle's accept or refuse callback and clears its replay flag. The
 * alliance-renounce check reuses the leave-alliance preprocessor when the empire belongs to an
 * alliance.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, System.Collections.IEnumerable, IGameInterface, IDisposable
{
	/// <summary>
	/// Checks run in a fixed order: the repository, a non-empty GUID list, each GUID being valid
	/// and registered, then a non-empty name. Because the name comes last, an order with GUIDs {A
	/// registered, B missing} and an empty name is rejected with the missing-entity message for B.
	/// </summary>
	private bool RegisterLesserNamePreprocessor(OrderRegisterLesserName order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The game entity repository cannot be found", new object[0]);
			return false;
		}
		// A null or zero-length array is rejected here, so the loop below always checks at least
		// one GUID.
		if (order.GUIDs == null || order.GUIDs.Length == 0)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "Order preprocessing failed because no guids are provided.", new object[0]);
			return false;
		}
		for (int i = 0; i < order.GUIDs.Length; i++)
		{
			if (!order.GUIDs[i].IsValid)
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Game, "Order preprocessing failed because a guid is invalid", new object[0]);
				return false;
			}
			IGameEntity gameEntity;
			// The fetched entity is not used. The lookup only proves the GUID is registered, and
			// the first missing GUID ends the check.
			if (!service.TryGetValue(order.GUIDs[i], out gameEntity))
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Game, "Order preprocessing failed because entity #{0} is not in the repository", new object[]
				{
					order.GUIDs[i]
				});
				return false;
			}
		}
		if (StaticString.IsNullOrEmpty(order.Name))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "Order preprocessing failed because the name is empty", new object[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The definition name must resolve in the anomaly database. Each target must be a valid,
	/// registered entity that implements IAnomalyHolder. The definition is never compared with the
	/// targets themselves.
	/// </summary>
	private bool RemoveAnomalyPreprocessor(OrderRemoveAnomaly order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The game entity repository cannot be found");
			return false;
		}
		IDatabase<AnomalyDefinition> database = Databases.GetDatabase<AnomalyDefinition>(false);
		if (database == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "Could not find the anomaly database", new object[0]);
			return false;
		}
		AnomalyDefinition anomalyDefinition;
		if (!database.TryGetValue(order.AnomalyDefinitionName, out anomalyDefinition))
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "anomaly {0} not found in the anomaly database", new object[]
			{
				order.AnomalyDefinitionName
			});
			return false;
		}
		// An empty Targets array skips this loop, so the order is accepted with no target checked.
		for (int i = 0; i < order.Targets.Length; i++)
		{
			GameEntityGUID gameEntityGUID = order.Targets[i];
			if (!gameEntityGUID.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Game, "One of the targets has an invalid GUID #{0}.", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			IGameEntity gameEntity = null;
			if (!service.TryGetValue(gameEntityGUID, out gameEntity))
			{
				Diagnostics.LogError(Diagnostics.Flags.Game, "The entity #{0} could not be found in the repository", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			// Being registered is not enough: the entity must be able to hold anomalies for
			// removal to make sense.
			if (!(gameEntity is IAnomalyHolder))
			{
				Diagnostics.LogError(Diagnostics.Flags.Game, "The entity #{0} is not an anomaly holder", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
		}
		return true;
	}

	private bool RemoveCoordinationRequestPreprocessor(OrderRemoveCoordinationRequest order)
	{
		ICoordinationRequestRepositoryService service = Services.GetService<ICoordinationRequestRepositoryService>();
		// The service is asserted rather than tested, so there is no logged false return for a
		// missing service here.
		global::Game.AssertNotNull(service);
		// Only existence matters. A request that is found passes with no further checks.
		CoordinationRequest coordinationRequest = service.GetCoordinationRequest(order.CoordinationRequestGUID);
		if (coordinationRequest == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not find the Coordination Request Game Entity", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		return true;
	}

	private bool RemoveCuriosityPreprocessor(OrderRemoveCuriosity order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(service);
		Curiosity curiosity;
		// Only the typed lookup of the curiosity GUID is required to succeed; nothing else about
		// the curiosity is inspected.
		if (!service.TryGetValue<Curiosity>(order.CuriosityGUID, out curiosity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.CuriosityGUID
			});
			return false;
		}
		return true;
	}

	private bool RemoveNodeEffectPreprocessor(OrderRemoveNodeEffect order)
	{
		INodeEffectRepositoryService service = Services.GetService<INodeEffectRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The node effect repository cannot be found", new object[0]);
			return false;
		}
		NodeEffect nodeEffect;
		if (!service.TryGetValue(order.GUID, out nodeEffect))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The node effect #{0} is not in the repository.", new object[]
			{
				order.GUID
			});
			return false;
		}
		return true;
	}

	private bool RemoveQuestEffectPreprocessor(OrderRemoveQuestEffect order)
	{
		// GUID validity is checked before the quest service is used, so an invalid GUID fails
		// without any lookup.
		if (!order.GUID.IsValid)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The GUID is not valid", new object[0]);
			return false;
		}
		IQuestManagementService service = Services.GetService<IQuestManagementService>();
		global::Game.AssertNotNull(service);
		QuestEffect effect = service.GetEffect(order.GUID);
		if (effect == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "Cannot remove effect #{0}, it does not exist", new object[]
			{
				order.GUID
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Only the array's presence and each GUID's validity are checked. Unlike the lesser-name
	/// check, an empty array passes, and the entity repository fetched below is never queried for
	/// the markers.
	/// </summary>
	private bool RemoveQuestMarkersPreprocessor(OrderRemoveQuestMarkers order)
	{
		if (order.GUIDs == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The GUID is not valid", new object[0]);
			return false;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(service);
		for (int i = 0; i < order.GUIDs.Length; i++)
		{
			if (!order.GUIDs[i].IsValid)
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Game, "The GUID is not valid", new object[0]);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Applies the same rule as the overload above, but to TargetGUIDs: the array must be non-null,
	/// each entry valid, and an empty array passes.
	/// </summary>
	private bool RemoveQuestMarkersPreprocessor(OrderRemoveQuestMarkersByTarget order)
	{
		if (order.TargetGUIDs == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The GUID is not valid", new object[0]);
			return false;
		}
		for (int i = 0; i < order.TargetGUIDs.Length; i++)
		{
			if (!order.TargetGUIDs[i].IsValid)
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Game, "The GUID is not valid", new object[0]);
				return false;
			}
		}
		return true;
	}

	private bool RenounceAlliancePreprocessor(OrderRenounceAlliance order)
	{
		// Exactly one empire index is required. Both zero and two indices are rejected with the
		// same message.
		if (order.EmpireIndices == null || order.EmpireIndices.Length != 1)
		{
			base.LogWarning("Order preprocessor failed because no empire index have been passed through the order.", new object[0]);
			return false;
		}
		IAllianceRepositoryService service = Services.GetService<IAllianceRepositoryService>();
		global::Game.AssertNotNull(service);
		Alliance alliance = null;
		Empire empire = null;
		// The catch-all turns a failed lookup into a logged false instead of an exception. For
		// example, index 7 with only 4 empires ends up here.
		try
		{
			empire = this.Game.Empires[order.EmpireIndices[0]];
		}
		catch
		{
			base.LogWarning("Order preprocessor failed because the empire could not be retrieved.", new object[0]);
			return false;
		}
		alliance = service.FindAllianceOf(empire);
		// An empire with no alliance passes directly. An empire in an alliance must also pass the
		// leave-alliance checks, run on this same order.
		if (alliance != null && !this.LeaveAlliancePreprocessor(order))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Validates that the original encounter exists, can be replayed and has both an attacker and a
	/// defender group. It then builds the replay by posting a create order, followed by a switch of
	/// the original encounter into the Replay state.
	/// </summary>
	private bool ReplayEncounterPreprocessor(OrderReplayEncounter order)
	{
		IServerEncounterRepositoryService service = Services.GetService<IServerEncounterRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The server encounter repository cannot be found", new object[0]);
			return false;
		}
		if (!order.EncounterGUID.IsValid)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The encounter GUID is not valid", new object[0]);
			return false;
		}
		ServerEncounter serverEncounter = null;
		if (!service.TryGetValue(order.EncounterGUID, out serverEncounter))
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The server encounter with GUID {0} is not registered", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		Encounter encounter = serverEncounter.GetEncounter();
		if (encounter == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The encounter with GUID {0} cannot be found", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		if (!encounter.CanBeReplayed)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The encounter with GUID {0} cannot be replayed", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		// Only the first attacker group is used, and its main garrison becomes the attacking
		// garrison of the replay.
		EncounterGroup attackerGroup = encounter.GetFirstGroupByRole(EncounterGroupRole.Attacker);
		if (attackerGroup == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The encounter with GUID {0} does not define any attacking group", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		Garrison attackerMainGarrison = attackerGroup.GetMainGarrison().Garrison;
		// The defender's main garrison is read only after the repository and the new GUID have
		// been obtained.
		EncounterGroup defenderGroup = encounter.GetFirstGroupByRole(EncounterGroupRole.Defender);
		if (defenderGroup == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The encounter with GUID {0} does not define any defending group", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		IGameEntityRepositoryService entityRepository = Services.GetService<IGameEntityRepositoryService>();
		if (entityRepository == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The game entity repository cannot be found", new object[0]);
			return false;
		}
		// A freshly generated GUID identifies the replay encounter. The original encounter's GUID
		// goes into the create order separately, cast to ulong.
		GameEntityGUID replayEncounterGuid = entityRepository.GenerateGUID();
		if (!replayEncounterGuid.IsValid)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "Encounter GUID is invalid", new object[0]);
			return false;
		}
		Garrison defenderMainGarrison = defenderGroup.GetMainGarrison().Garrison;
		// Join data lists attackers first, then defenders. For example, 2 attackers and 3
		// defenders give a five-entry list, where entries 0–1 are attackers and 2–4 are defenders.
		List<OrderJoinEncounter.EncounterContenderJoinData> contenderJoinData = new List<OrderJoinEncounter.EncounterContenderJoinData>();
		for (int i = 0; i < attackerGroup.Contenders.Count; i++)
		{
			contenderJoinData.Add(attackerGroup.Contenders[i].ContenderJoinData);
		}
		for (int j = 0; j < defenderGroup.Contenders.Count; j++)
		{
			contenderJoinData.Add(defenderGroup.Contenders[j].ContenderJoinData);
		}
		OrderCreateAndInitEncounter createEncounterOrder = new OrderCreateAndInitEncounter(attackerMainGarrison, defenderMainGarrison, encounter.Orbit, replayEncounterGuid, contenderJoinData, attackerGroup.FinalSetup, defenderGroup.FinalSetup, (ulong)order.EncounterGUID);
		// Both orders go to the original server encounter, and the create order is posted before
		// the state change.
		serverEncounter.PostOrder(createEncounterOrder, true);
		OrderSetEncounterState setReplayStateOrder = new OrderSetEncounterState(order.EncounterGUID, EncounterState.Replay);
		serverEncounter.PostOrder(setReplayStateOrder, true);
		return true;
	}

	/// <summary>
	/// Despite the name, this check acts on the battle once it is found. It calls the refuse or
	/// accept callback depending on the order, then clears CanBeReplayed on either path.
	/// </summary>
	private bool ReplayGroundBattlePreprocessor(OrderReplayGroundBattle order)
	{
		IServerGroundBattleRepositoryService service = Services.GetService<IServerGroundBattleRepositoryService>();
		global::Game.AssertNotNull(service);
		ServerGroundBattle serverGroundBattle;
		// An unknown battle GUID is the only failure, and it leaves the battle untouched.
		if (!service.TryGetValue(order.GroundBattleGUID, out serverGroundBattle))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ServerGroundBattle #{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.GroundBattleGUID
			});
			return false;
		}
		if (order.IsReplayRefused)
		{
			serverGroundBattle.OnReplayRefused();
		}
		else
		{
			serverGroundBattle.OnReplayAccepted();
		}
		// The flag is cleared after the callback in both branches, so an accepted replay also
		// leaves the battle marked as not replayable.
		serverGroundBattle.CanBeReplayed = false;
		return true;
	}
}
