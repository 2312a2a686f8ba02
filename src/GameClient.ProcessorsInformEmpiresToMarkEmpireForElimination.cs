/*
 * Coroutine processors that apply game orders on the client. Each one checks its order against the
 * empire array and the repository services, and stops early with `yield break` when a check fails,
 * usually after logging an error. When the checks pass, it changes empires, alliances, war
 * instances or encounters, then posts events through the event service. Services are fetched with
 * `Services.GetService` on every call rather than cached. The encounter processor hands contender
 * setup to `ParseEncounterContendersJoinData` and only announces the battle if that returns true.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion

public partial class GameClient : GameInterface, IGameClient {
  private IEnumerator InformEmpiresProcessor(OrderInformEmpires order) {
    if (order.EmpireIndexes == null) {
      global::Game.LogError("Order preprocessor failed because the Empire indexes array is null.");
      yield break;
    }

    if (order.MessageReference == null) {
      global::Game.LogError("Order preprocessor failed because the Message Reference is null.");
      yield break;
    }

    // Every index is checked before any notification is sent, so one bad index cancels the whole
    // order. For example, with 4 empires and indexes {0, 3, 4}, the 4 fails and no empire is
    // informed.
    for (int i = 0; i < order.EmpireIndexes.Length; i++) {
      if (order.EmpireIndexes[i] < 0 || order.EmpireIndexes[i] >= this.Game.Empires.Length) {
        global::Game.LogError("Order preprocessor failed because one of the Empire indexes is not valid.");
        yield break;
      }
    }

    var eventService = Services.GetService<IEventService>();
    global::Game.AssertNotNull(eventService);

    var game = global::Game.GetGame();
    global::Game.AssertNotNull(game);

    // Each listed empire gets its own information message, which carries the order's message
    // reference and quest instance ID. An index that appears twice produces two messages.
    for (int i = 0; i < order.EmpireIndexes.Length; i++) {
      var empire = game.Empires[order.EmpireIndexes[i]];
      eventService.Notify(new EventInformationMessage(empire, order.MessageReference, order.QuestInstanceID));
    }
  }

  private IEnumerator JoinAllianceProcessor(OrderJoinAlliance order) {
    if (!order.GUID.IsValid) {
      global::Game.LogError("Order processor failed because the alliance GUID is not valid.");
      yield break;
    }

    var diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();

    // All GUIDs are resolved into a list before any war is destroyed. A missing war instance
    // therefore stops the order before any war instance is destroyed.
    if (order.WarInstancesToDestroyGUIDs != null && order.WarInstancesToDestroyGUIDs.Length > 0) {
      var resolvedWarInstances = new List<WarInstance>();
      for (int i = 0; i < order.WarInstancesToDestroyGUIDs.Length; i++) {
        WarInstance warInstance = null;
        if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstancesToDestroyGUIDs[i], out warInstance)) {
          global::Game.LogError("Order processor failed because the war instance #{0} could not be found in the repository.", order.WarInstancesToDestroyGUIDs[i]);
          yield break;
        }
        resolvedWarInstances.Add(warInstance);
      }
      for (int i = 0; i < resolvedWarInstances.Count; i++) {
        var destroyedWarInstance = resolvedWarInstances[i];
        // The repository service is cast to its control interface because destruction is only
        // exposed there. The cast throws if the service does not implement it.
        var diplomaticWarRepositoryControl = (IDiplomaticWarRepositoryControl)diplomaticWarRepositoryService;
        diplomaticWarRepositoryControl.DestroyWarInstance(destroyedWarInstance, true);
      }
    }

    var allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();

    Alliance alliance = null;
    if (!allianceRepositoryService.TryGetAlliance(order.GUID, out alliance)) {
      global::Game.LogError("Order processor failed because the alliance could not be found in the repository.");
      yield break;
    }

    Empire empire = null;
    // An out-of-range empire index throws inside the array access. The catch turns that into a
    // logged failure instead of an exception escaping the coroutine.
    try {
      empire = this.Game.Empires[order.EmpireIndex];
    } catch {
      global::Game.LogError("Order processor failed because the empire could not be retrieved.");
      yield break;
    }

    // reset the waiting flag 
    var forAffairAgency = empire.GetAgency<DepartmentOfForeignAffairs>();
    global::Game.AssertNotNull(forAffairAgency);
    forAffairAgency.IsWaitingForAllianceOrder = false;

    // The alliance-side entry returned here is what the join events carry, rather than the bare
    // empire.
    var allianceEmpire = alliance.AddEmpire(empire);
    allianceRepositoryService.RefreshAlliance(alliance);

    var eventService = Services.GetService<IEventService>();

    // Every non-eliminated major empire is told of the join, not only the alliance members.
    foreach (var entry in this.Game.EnumerableNonEliminatedMajorEmpires) {
      eventService.Notify(new EventEmpireJoinedAlliance(entry, alliance, allianceEmpire));
    }
  }

  private IEnumerator JoinEncounterProcessor(OrderJoinEncounter order) {

    // Unlike the other processors, each failed check here exits without logging anything.
    var encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
    if (encounterRepositoryService == null) {
      yield break;
    }

    if (!order.EncounterGUID.IsValid) {
      yield break;
    }

    Encounter encounter;
    if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter)) {
      yield break;
    }
    // If any contender entry is rejected, contenders are not marked as joined and no battle events
    // are sent.
    if (!ParseEncounterContendersJoinData(encounter, order.ContendersData)) {
      yield break;
    }

    encounter.NotifyContendersJoined();

    var eventService = Services.GetService<IEventService>();
    if (eventService != null) {
      // Each contender's empire receives one battle-setup event, followed by a single event for
      // the AI.
      foreach (EncounterContender contender in encounter.GetContenders()) {
        eventService.Notify(new EventBattleSetup(contender.Empire, encounter));
      }
      eventService.Notify(new AIEventBattleSetup(encounter));
    }
  }

  private bool ParseEncounterContendersJoinData(Encounter encounter, List<OrderJoinEncounter.EncounterContenderJoinData> contendersJoinData) {
    // Each entry is validated and applied in list order. A rejected entry returns false at once,
    // and the simple-encounter update at the end is then skipped.
    for (int i = 0; i < contendersJoinData.Count; i++) {
      OrderJoinEncounter.EncounterContenderJoinData encounterContenderJoinData = contendersJoinData[i];
      if (0 > encounterContenderJoinData.GroupIndex || encounterContenderJoinData.GroupIndex >= encounter.Groups.Length) {
        return false;
      }

      if (0 > encounterContenderJoinData.EmpireIndex || encounterContenderJoinData.EmpireIndex >= this.Game.Empires.Length) {
        return false;
      }

      // A displayed index of -1 means the contender is shown as its own empire, so the range check
      // is skipped. With 3 empires, -1 and 2 pass, while 3 or -2 are rejected.
      if (encounterContenderJoinData.DisplayedEmpireIndex != -1 && (0 > encounterContenderJoinData.DisplayedEmpireIndex || encounterContenderJoinData.DisplayedEmpireIndex >= this.Game.Empires.Length)) {
        return false;
      }

      EncounterGroup group = encounter.Groups[encounterContenderJoinData.GroupIndex];
      Empire empire = this.Game.Empires[encounterContenderJoinData.EmpireIndex];
      GameNode orbit = encounter.Orbit;

      var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();

      // A citadel joins the group only if this empire's system at the encounter orbit is in the
      // Colony state and has a citadel.
      var colonizedStarSystem = colonizedStarSystemRepositoryService.GetValue(empire, orbit.NodePosition);
      if (colonizedStarSystem != null && colonizedStarSystem.State == StarSystemState.Colony && colonizedStarSystem.Citadel != null) {
        var citadel = new EncounterCitadel(encounter.GenerateEncounterEntityGUID(), colonizedStarSystem.Citadel, group, encounter);
        group.RegisterCitadel(citadel, encounter);
      }

      // A detection probe at the orbit can only raise the group's vision, never lower it. With
      // probe strength 5 and group strength 3, the base becomes 5 and the difference passed is 2;
      // a probe of 2 leaves the group unchanged.
      if (orbit.DetectionProbes.ContainsKey(empire.EmpireIndex)) {
        DetectionProbe detectionProbe = orbit.DetectionProbes[empire.EmpireIndex];
        float probeVisionStrength = detectionProbe.GetPropertyValue(SimulationProperties.DetectionProbe.VisionStrength);
        float groupVisionStrength = group.GetPropertyValue(SimulationProperties.EncounterGroup.VisionStrength);
        if (probeVisionStrength > groupVisionStrength) {
          group.SetPropertyBaseValue(SimulationProperties.EncounterGroup.VisionStrength, probeVisionStrength, probeVisionStrength - groupVisionStrength, 0d, true);
        }
      }

      EncounterContender contender;
      if (encounterContenderJoinData.DisplayedEmpireIndex != -1) {
        Empire displayedEmpire = this.Game.Empires[encounterContenderJoinData.DisplayedEmpireIndex];
        contender = new EncounterContender(empire, encounterContenderJoinData.Role, encounterContenderJoinData.DefaultState, displayedEmpire, encounterContenderJoinData);
      } else {
        contender = new EncounterContender(empire, encounterContenderJoinData.Role, encounterContenderJoinData.DefaultState, empire, encounterContenderJoinData);
      }
      group.AddContender(contender);

      // The flag tells the group whether this setup comes from the group leader.
      if (encounterContenderJoinData.DefaultSetup != null) {
        group.RegisterContenderSetup(encounterContenderJoinData.DefaultSetup, encounterContenderJoinData.Role == EncounterContenderRole.GroupLeader);
      }

      // A leader entry resets the group's ship distribution for its empire and resets the play
      // prerequisite context. Entries with any other role leave both as they are.
      if (encounterContenderJoinData.Role == EncounterContenderRole.GroupLeader) {
        group.Setup.ResetShipDistributionMethod(contender.Empire);
        group.ResetPlayPrerequisiteContext();
      }
    }

    encounter.UpdateIsSimpleEncounter();
    return true;
  }

  private IEnumerator JoinWarInstanceProcessor(OrderJoinWarInstance order) {
    // Because this is an iterator, the null check runs on the first `MoveNext`, not when the
    // method is called.
    if (order == null) {
      throw new ArgumentNullException("order");
    }

    if (!order.WarInstanceGUID.IsValid) {
      global::Game.LogError("Order processor failed because the provided war instance GUID #{0} is not valid.", order.WarInstanceGUID);
      yield break;
    }

    var diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();

    WarInstance warInstance = null;
    if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstanceGUID, out warInstance)) {
      global::Game.LogError("Order processor failed because the war instance #{0} could not be found in the repository.", order.WarInstanceGUID);
      yield break;
    }
    if (order.Role == WarGroup.Role.None) {
      global::Game.LogError("Order processor failed because role is not set.");
      yield break;
    }

    Empire empire = null;
    try {
      empire = this.Game.Empires[order.EmpireDescriptor.EmpireIndex];
    } catch {
      global::Game.LogError("Order processor failed because the empire could not be retrieved.");
      yield break;
    }

    WarGroup warGroup = warInstance.GetWarGroup(order.Role);
    if (warGroup == null) {
      global::Game.LogError("Order processor failed because there is no war group corresponding to role '{0}'.", order.Role);
      yield break;
    }

    WarEmpire warEmpire = warGroup.AddEmpire(empire);
    // War points are transferred only when the descriptor carries a positive amount; zero or
    // negative values skip the transfer.
    if (order.EmpireDescriptor.WarPoints > 0f) {
      warEmpire.TransferWarPoints(order.EmpireDescriptor);
    }

    // The opposing group, when one exists, is told about the new empire so it can react to the
    // added opponent.
    WarGroup opponentWarGroup = warInstance.GetOpponentWarGroup(order.Role);
    if (opponentWarGroup != null) {
      opponentWarGroup.OnOpponentEmpireAdded(warEmpire);
    }
  }

  private IEnumerator LeaveAllianceProcessor(OrderLeaveAlliance order) {

    Empire empire = null;
    // The first index chooses the alliance to act on and the empire reported in the final events.
    // An empty index array lands in the catch.
    try {
      empire = this.Game.Empires[order.EmpireIndices[0]];
    } catch {
      LogError("Order processor failed because the empire could not be retrieved.");
      yield break;
    }

    var eventService = Services.GetService<IEventService>();
    AssertNotNull(eventService);

    var allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
    AssertNotNull(allianceRepositoryService);

    Alliance alliance = allianceRepositoryService.FindAllianceOf(empire);

    if (alliance == null) {
      LogError("Order processor failed because the empire is not in an alliance.");
      yield break;
    }

    // When relation changes are requested, a state name is required before any empire is removed.
    if (order.HandleRelationStateChanges && StaticString.IsNullOrEmpty(order.NewRelationStateName)) {
      LogError("Order processor failed because the new relation state has not been provided.");
      yield break;
    }

    for (int i = 0; i < order.EmpireIndices.Length; i++) {
      Empire leavingEmpire = null;
      try {
        leavingEmpire = this.Game.Empires[order.EmpireIndices[i]];
      } catch {
        LogError("Order processor failed because the empire could not be retrieved.");
        yield break;
      }

      // Removal happens before the relation loop, so the loop only visits the remaining members.
      // The index check below keeps the leaving empire skipped even if it is still listed.
      alliance.RemoveEmpire(leavingEmpire);

      if (order.HandleRelationStateChanges) {
        IForeignAffairsManagement leavingForeignAffairs = leavingEmpire.GetAgency<DepartmentOfForeignAffairs>();
        AssertNotNull(leavingForeignAffairs);

        foreach (AllianceEmpire alliedEmpire in alliance) {
          if (leavingEmpire.Index == alliedEmpire.Empire.Index) {
            continue;
          }

          IForeignAffairsManagement alliedForeignAffairs = alliedEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
          AssertNotNull(alliedForeignAffairs);

          // The relation is set in both directions, so each side's foreign affairs department
          // records the new state.
          leavingForeignAffairs.SetDiplomaticRelationState(alliedEmpire.Empire, order.NewRelationStateName, false, null);
          alliedForeignAffairs.SetDiplomaticRelationState(leavingEmpire, order.NewRelationStateName, false, null);
        }
      }
    }

    // With 3 members and 2 leaving, one empire is left. The alliance is then destroyed if the
    // order allows it; otherwise it is refreshed. Events go out before the destroy call so
    // recipients get the alliance object first.
    if (alliance.EmpireCount <= 1 && order.DestroyAllianceIfEmpty) {
      foreach (Empire allianceDestroyedRecipient in this.Game.EnumerableNonEliminatedMajorEmpires) {
        eventService.Notify(new EventAllianceDestroyed(allianceDestroyedRecipient, alliance, empire));
      }
      allianceRepositoryService.DestroyAlliance(alliance, true);
    } else {
      foreach (Empire leaveAllianceRecipient in this.Game.EnumerableNonEliminatedMajorEmpires) {
        eventService.Notify(new EventLeaveAlliance(leaveAllianceRecipient, alliance, empire));
      }
      allianceRepositoryService.RefreshAlliance(alliance);
    }
    yield break;
  }

  private IEnumerator MarkEmpireForEliminationProcessor(OrderMarkEmpireForElimination order) {
    // The assert reports a bad index, and the check that follows still exits if the assert does
    // not stop execution.
    global::Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid Empire index");
    if (order.EmpireIndex < 0 || order.EmpireIndex >= this.Game.Empires.Length) {
      yield break;
    }

    var empire = this.Game.Empires[order.EmpireIndex];
    // Only the flag is set here; the empire is not removed by this processor.
    empire.MarkedForElimination = true;

    yield break;
  }
}
