/*
 * Coroutine order processors look up game services and check the order's GUIDs or indices against
 * them. They then change repositories, empires, quests or encounters. Most failed checks log
 * through Diagnostics and stop with yield break, and a few stop without logging. In loops that
 * check and change together, an early stop keeps the changes made for earlier items.
 * RenounceAllianceProcessor yields LeaveAllianceProcessor's enumerator before it notifies the
 * empire's foreign affairs department.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Xml;

using UnityEngine;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	/// <summary>
	/// Every GUID is checked before any name is registered, so one invalid GUID or one missing from
	/// the repository cancels the whole order and registers nothing.
	/// </summary>
	private IEnumerator RegisterLesserNameProcessor(OrderRegisterLesserName order)
	{
		var gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepository == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Orders, "The game entity repository cannot be found");
			yield break;
		}

		if (order.GUIDs == null || order.GUIDs.Length == 0)
		{
			Diagnostics.LogError(Diagnostics.Flags.Orders, "Order preprocessing failed because no guids are provided.");
			yield break;
		}

		for (int index = 0; index < order.GUIDs.Length; index++)
		{
			if (!order.GUIDs[index].IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Orders, "Order preprocessing failed because a guid is invalid");
				yield break;
			}

			// The entity found here is only used to prove the GUID is known, and it is then
			// discarded.
			IGameEntity gameEntity;
			if (!gameEntityRepository.TryGetValue(order.GUIDs[index], out gameEntity))
			{
				Diagnostics.LogError(Diagnostics.Flags.Orders, "Order preprocessing failed because entity #{0} is not in the repository", new object[] { order.GUIDs[index] });
				yield break;
			}
		}

		// The name is checked only after the GUIDs, so an order with both a bad GUID and an empty
		// name logs only the GUID error.
		if (StaticString.IsNullOrEmpty(order.Name))
		{
			Diagnostics.LogError(Diagnostics.Flags.Orders, "Order preprocessing failed because the name is empty");
			yield break;
		}

		// The name is registered with every lesser empire for every GUID; for example, 2 lesser
		// empires and 3 GUIDs make 6 RegisterLesserName calls.
		foreach (LesserEmpire lesserEmpire in base.Game.EnumerableLesserEmpires)
		{
			for (int index = 0; index < order.GUIDs.Length; index++)
			{
				lesserEmpire.RegisterLesserName(order.GUIDs[index], order.Name);
			}
		}

		yield break;
	}

	private IEnumerator RemoveAnomalyProcessor(OrderRemoveAnomaly order)
	{
		var gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepository == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Orders, "The game entity repository cannot be found");
			yield break;
		}

		// A missing anomaly database stops the order before any target is read.
		var anomalyDatabase = Databases.GetDatabase<AnomalyDefinition>(false);
		if (anomalyDatabase == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Orders, "Could not find the anomaly database");
			yield break;
		}

		// Targets are checked and changed in the same pass, so a bad GUID at index 2 stops the
		// order after targets 0 and 1 have already lost their anomaly.
		for (int index = 0; index < order.Targets.Length; index++)
		{
			GameEntityGUID targetGUID = order.Targets[index];
			if (!targetGUID.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Orders, "One of the targets has an invalid GUID #{0}.", new object[] { targetGUID });
				yield break;
			}

			IGameEntity gameEntity = null;
			if (!gameEntityRepository.TryGetValue(targetGUID, out gameEntity))
			{
				Diagnostics.LogError(Diagnostics.Flags.Orders, "The entity #{0} could not be found in the repository", new object[] { targetGUID });
				yield break;
			}

			IAnomalyHolder anomalyHolder = gameEntity as IAnomalyHolder;
			if (anomalyHolder == null)
			{
				Diagnostics.LogError(Diagnostics.Flags.Orders, "The entity #{0} is not an anomaly holder", new object[] { targetGUID });
				yield break;
			}

			// A holder without an anomaly of that name is skipped, and the other targets are still
			// processed.
			var anomaly = anomalyHolder.GetAnomalyByName(order.AnomalyDefinitionName);
			if (anomaly == null)
			{
				continue;
			}

			anomalyHolder.RemoveAnomaly(anomaly);
		}

		yield break;
	}

	private IEnumerator RemoveCoordinationRequestProcessor(OrderRemoveCoordinationRequest order)
	{
		var coordinationRequestRepositoryService = Services.GetService<ICoordinationRequestRepositoryService>();
		// The service and the request are asserted rather than branched on, so nothing here stops
		// the coroutine early.
		global::Game.AssertNotNull(coordinationRequestRepositoryService);

		var coordinationRequest = coordinationRequestRepositoryService.GetCoordinationRequest(order.CoordinationRequestGUID);
		global::Game.AssertNotNull(coordinationRequest);

		coordinationRequestRepositoryService.DestroyCoordinationRequest(coordinationRequest);

		yield break;
	}

	private IEnumerator RemoveCuriosityProcessor(OrderRemoveCuriosity order)
	{
		// Each failure path below ends the coroutine without logging anything.
		if (!order.CuriosityGUID.IsValid)
		{
			yield break;
		}

		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			yield break;
		}

		IGameEntity gameEntity = null;
		if (!gameEntityRepositoryService.TryGetValue(order.CuriosityGUID, out gameEntity))
		{
			yield break;
		}

		// Only entities that are a Curiosity are removed, through the controller the curiosity
		// itself references.
		var curiosity = gameEntity as Curiosity;
		if (curiosity == null)
		{
			yield break;
		}

		curiosity.CuriosityController.RemoveCuriosity(curiosity, true);

		yield break;
	}

	private IEnumerator RemoveNodeEffectProcessor(OrderRemoveNodeEffect order)
	{
		var nodeEffectRepositoryService = Services.GetService<INodeEffectRepositoryService>();
		if (nodeEffectRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Orders, "The node effect repository cannot be found");
			yield break;
		}

		NodeEffect nodeEffect;
		if (!nodeEffectRepositoryService.TryGetValue(order.GUID, out nodeEffect))
		{
			Diagnostics.LogError(Diagnostics.Flags.Orders, "The node effect #{0} is not in the repository.", new object[] { order.GUID });
			yield break;
		}

		nodeEffectRepositoryService.Unregister(nodeEffect);

		yield break;
	}

	private IEnumerator RemoveQuestEffectProcessor(OrderRemoveQuestEffect order)
	{
		if (!order.GUID.IsValid)
		{
			Diagnostics.LogError(Diagnostics.Flags.Orders, "The GUID is not valid");
			yield break;
		}

		var questManagementService = Services.GetService<IQuestManagementService>();
		global::Game.AssertNotNull(questManagementService);

		// The effect's existence is looked up first so a missing effect is logged instead of being
		// passed to RemoveEffect.
		var questEffect = questManagementService.GetEffect(order.GUID);
		if (questEffect == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Orders, "Cannot remove effect #{0}, it does not exist", new object[] { order.GUID });
			yield break;
		}

		questManagementService.RemoveEffect(order.GUID);

		yield break;
	}

	private IEnumerator RemoveQuestMarkersProcessor(OrderRemoveQuestMarkers order)
	{
		if (order.GUIDs == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Orders, "The GUID is not valid");
			yield break;
		}

		var questManagementService = Services.GetService<IQuestManagementService>();
		global::Game.AssertNotNull(questManagementService);

		var repository = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(repository);

		// A GUID that is valid but has no QuestMarker in the repository is skipped. An invalid
		// GUID stops the loop after markers for earlier GUIDs have already been unregistered.
		for (int index = 0; index < order.GUIDs.Length; index++)
		{
			if (!order.GUIDs[index].IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Orders, "The GUID is not valid");
				yield break;
			}

			QuestMarker marker;
			if (repository.TryGetValue<QuestMarker>(order.GUIDs[index], out marker))
			{
				questManagementService.Unregister(marker);
			}
		}
	}

	/// <summary>
	/// This overload is chosen by the order type and removes markers by the entity they target, not
	/// by the markers' own GUIDs.
	/// </summary>
	private IEnumerator RemoveQuestMarkersProcessor(OrderRemoveQuestMarkersByTarget order)
	{
		if (order.TargetGUIDs == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Orders, "The GUID is not valid");
			yield break;
		}

		for (int index = 0; index < order.TargetGUIDs.Length; index++)
		{
			if (!order.TargetGUIDs[index].IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Orders, "The GUID is not valid");
				yield break;
			}

			// The quest service is looked up again for each target GUID.
			var questManagementService = Services.GetService<IQuestManagementService>();
			global::Game.AssertNotNull(questManagementService);

			var markers = questManagementService.GetMarkers(order.TargetGUIDs[index]);
			// Every marker returned for this target is unregistered.
			foreach (var marker in markers)
			{
				questManagementService.Unregister(marker);
			}
		}
	}

	private IEnumerator RenounceAllianceProcessor(OrderRenounceAlliance order)
	{
		// Exactly one empire index is accepted, so an order with two indices is rejected the same
		// way as an order with none.
		if (order.EmpireIndices == null || order.EmpireIndices.Length != 1)
		{
			LogError("Order processor failed because no empire index have been passed through the order.", new object[0]);
			yield break;
		}

		IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
		global::Game.AssertNotNull(allianceRepositoryService);

		Alliance baseAlliance = null;
		Empire empire = null;
		// Any exception from the lookup, such as an index outside the empire list, is caught and
		// turned into a logged stop.
		try
		{
			empire = base.Game.Empires[order.EmpireIndices[0]];
		}
		catch
		{
			LogError("Order processor failed because the empire could not be retrieved.", new object[0]);
			yield break;
		}

		baseAlliance = allianceRepositoryService.FindAllianceOf(empire);
		if (baseAlliance != null)
		{
			// The same order is handed on, so the leave processor works on the same empire index.
			yield return this.LeaveAllianceProcessor(order);
		}

		// The foreign affairs department is told of the renouncement whether or not the empire was
		// in an alliance.
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		departmentOfForeignAffairs.OnAllianceRenounce(order.NewRelationStateName);

		yield break;
	}

	private IEnumerator ReplayGroundBattleProcessor(OrderReplayGroundBattle order)
	{
		// An invalid GUID ends the coroutine without logging, unlike the missing battle case
		// below.
		if (!order.GroundBattleGUID.IsValid)
		{
			yield break;
		}

		var groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
		global::Game.AssertNotNull(groundBattleRepositoryService);

		GroundBattle groundBattle;
		if (!groundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out groundBattle))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve GroundBattle #{2}", new object[] { base.GetType(), order.GetType(), order.GroundBattleGUID });
			yield break;
		}

		// IsReplayRefused selects which of the two battle callbacks runs.
		if (order.IsReplayRefused)
		{
			groundBattle.OnReplayRefused();
		}
		else
		{
			groundBattle.OnReplayAccepted();
		}

		yield break;
	}

	private IEnumerator ReportEncounterProcessor(OrderReportEncounter order)
	{
		// Each failed check below ends the coroutine silently.
		var encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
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

		// The encounter enters the Report state before the replay time limit from the order is
		// stored on it.
		encounter.SetState(EncounterState.Report);
		encounter.ReplayTimeLimit = order.ReplayTimeLimit;

		var contenders = encounter.GetContenders();
		foreach (var contender in contenders)
		{
			// Contenders of the replay empire keep their current state, and all others are marked
			// as having acknowledged the report. For example, with three contenders and one from
			// the replay empire, two are marked.
			if (contender.Empire != encounter.ReplayEmpire)
			{
				contender.SetState(EncounterContenderState.ReportAknowledged);
			}
		}

		var eventService = Services.GetService<IEventService>();
		global::Game.AssertNotNull(eventService);

		// Each contender, including the replay empire's, gets its own EventBattleReport built from
		// its empire and the encounter.
		foreach (var contender in contenders)
		{
			Empire opponentEmpire = contender.Group.GetOpponentLeader().Empire;
			var gameEvent = new EventBattleReport(contender.Empire, encounter);
			eventService.Notify(gameEvent);
		}

		yield break;
	}
}
