/*
 * Moves an empire's fleets, probes and obliterator projectiles across turns through passes
 * registered on the empire. At turn begin, the server posts one move order per idle probe and
 * projectile, guarded by a flag so this happens once per turn. At turn finish, it resumes fleet
 * go-to actions and polls each frame until labour's entity actions show no pending moves, then
 * clears the flag. At client turn end, spent movement is reset on every fleet and hangar ship.
 * Defense supplies the entities and Labour the running actions; both are fetched in OnInitialize
 * and dropped on release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using Cyrotor;

#pragma warning disable 169 // Never used

[OrderProcessor(typeof(OrderMoveIdleFleets), "MoveIdleFleets")]
public class DepartmentOfTransportation : Agency
{
    private DepartmentOfDefense departmentOfDefense;

    private DepartmentOfLabour departmentOfLabour;

    /// <summary>
    /// Set once probes and projectiles have been sent this turn and cleared after their moves
    /// finish. It is saved as HasMovedProbes, so a game restored mid-turn does not send them again.
    /// </summary>
    private bool hasMovedEntities;

    /// <summary>
    /// A node may be added more than once. Remove drops a single occurrence, so the node stays
    /// ignored until every addition has been removed.
    /// </summary>
    private List<NodePosition> autoExploreIgnoreList = new List<NodePosition>();

    /// <summary>
    /// While this list is non-empty, the turn-finished go-to pass keeps waiting. Nothing in this
    /// class adds or removes entries; the list is exposed through
    /// FleetGUIDsAwaitingAutoExploreOrder.
    /// </summary>
    private List<GameEntityGUID> fleetGUIDsAwaitingAutoExploreOrder = new List<GameEntityGUID>();

    #region Constructor
    public DepartmentOfTransportation(Empire owner)
      : base(owner)
    {
    }
    #endregion

    #region Serialization
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
      base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
      base.SerializeElements(serializer, versionProvider);
      this.hasMovedEntities = serializer.SerializeElement<bool>("HasMovedProbes", this.hasMovedEntities);
    }
    #endregion

    #region Processor
    /// <summary>
    /// Handles the order at once: every fleet go-to action is resumed and the coroutine ends
    /// without waiting.
    /// </summary>
    private IEnumerator MoveIdleFleetsProcessor(OrderMoveIdleFleets order)
    {
      this.ContinueAllFleetsMovement();
      yield break;
    }
    #endregion

    #region Properties
    public List<GameEntityGUID> FleetGUIDsAwaitingAutoExploreOrder
    {
      get
      {
        return this.fleetGUIDsAwaitingAutoExploreOrder;
      }
    }
    #endregion

    #region Methods
    public void MoveProbe(Probe probe, bool start)
    {
      // Without a server controller this returns without posting anything.
      if (probe.Empire.PlayerControllers.Server == null)
      {
        return;
      }
      float propertyValue = probe.GetPropertyValue(SimulationProperties.Probe.Speed);
      // The target is one step of Speed along the normalized direction. At (10,0,0) heading
      // (3,4,0) with speed 5, the target is (13,4,0).
      GalaxyPosition galaxyPositionModified = (GalaxyPosition)((Vector3)probe.GalaxyPosition + probe.Direction.normalized * propertyValue);
      EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(MoveToProbeAction.ActionDefinitionReference);
      Game.AssertNotNull(entityActionDefinition);
      EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(probe, new object[]
      {
        galaxyPositionModified,
        start
      });
      // An order is posted only when a context was built and the action can run; otherwise the
      // probe does not move this turn.
      if (entityActionContext != null && entityActionDefinition.CanBeExecuted(probe, entityActionContext, null, null))
      {
        OrderEntityAction order = new OrderEntityAction(this.empire.Index, entityActionDefinition, probe, entityActionContext);
        this.empire.PlayerControllers.Server.PostOrder(order);
        return;
      }
    }

    public void MoveObliteratorProjectile(ObliteratorProjectile projectile, bool start)
    {
      if (projectile.Empire.PlayerControllers.Server == null)
      {
        return;
      }

      float propertyValue = projectile.Speed;
      // Distance at which a locked destination counts as reached.
      float dist = 1.5f;

      GalaxyPosition direction = projectile.Destination.GalaxyPosition - projectile.GalaxyPosition;
      GalaxyPosition movePosition;
      bool hasCompletedMove;
      bool hitSomething;
      // The four cases are checked in order. With a locked destination 4 away and speed 3, 3 > 4 -
      // 1.5, so the projectile moves one unit short of the destination and reports a hit. With an
      // unlocked destination 2 away and speed 3, it lands exactly and completes the move.
      if (projectile.Destination.IsLocked && direction.Magnitude < dist)
      { // do not move, since the location is close enough and is locked
        movePosition = projectile.GalaxyPosition;
        hasCompletedMove = false;
        hitSomething = true;
      }
      else if (projectile.Destination.IsLocked && propertyValue > direction.Magnitude - dist)
      {
        // Stops one normalized step before the destination, not dist units before it.
        movePosition = projectile.Destination.GalaxyPosition - direction.Normalized;
        hasCompletedMove = false;
        hitSomething = true;
      }
      else if (propertyValue > direction.Magnitude)
      { // destination will be reached, hasCompletedMove = true
        movePosition = projectile.Destination.GalaxyPosition;
        hasCompletedMove = true;
        hitSomething = false;
      }
      else
      { // move along the direction
        movePosition = projectile.GalaxyPosition + direction.Normalized * propertyValue;
        hasCompletedMove = false;
        hitSomething = false;
      }

      EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(MoveToObliteratorProjectileAction.ActionDefinitionReference);
      Game.AssertNotNull(entityActionDefinition);
      // The arguments are positional: move position, start flag, completed-move flag, hit flag.
      EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(projectile, new object[]
        {
          movePosition,
          start,
          hasCompletedMove,
          hitSomething
        });
      if (entityActionContext != null && entityActionDefinition.CanBeExecuted(projectile, entityActionContext, null, null))
      {
        OrderEntityAction order = new OrderEntityAction(this.empire.Index, entityActionDefinition, projectile, entityActionContext);
        this.empire.PlayerControllers.Server.PostOrder(order);
      }
    }

    public void ContinueAllFleetsMovement()
    {
      // Walks from the end, which keeps the remaining indices valid if an action leaves the list
      // during Continue.
      for (int i = this.departmentOfLabour.EntityActions.Count - 1; i >= 0; i--)
      {
        EntityAction items = this.departmentOfLabour.EntityActions[i];
        GoToFleetAction goToFleetAction = items as GoToFleetAction;
        if (goToFleetAction != null)
        {
          goToFleetAction.Continue();
        }
      }
    }

    public int GetNumberOfMovableFleets()
    {
      int movableFleetCount = 0;
      for (int i = 0; i < this.departmentOfLabour.EntityActions.Count; i++)
      {
        EntityAction labourAction = this.departmentOfLabour.EntityActions[i];
        GoToFleetAction goToFleetAction = labourAction as GoToFleetAction;
        // Counts only go-to actions that have a definition and are both able to move and locked.
        // All other action types are ignored.
        if (goToFleetAction != null && goToFleetAction.Definition != null && goToFleetAction.IsAbleToMove && goToFleetAction.IsLocked)
        {
          movableFleetCount++;
        }
      }
      return movableFleetCount;
    }

    public void AddNodeToAutoExplorationIgnoreList(NodePosition nodePosition)
    {
      this.autoExploreIgnoreList.Add(nodePosition);
    }

    public void RemoveNodeFromAutoExplorationIgnoreList(NodePosition nodePosition)
    {
      this.autoExploreIgnoreList.Remove(nodePosition);
    }

    public bool IsNodeIgnoredForAutoExploration(NodePosition nodePosition)
    {
      return this.autoExploreIgnoreList.Contains(nodePosition);
    }
    #endregion

    #region Agency
    protected override IEnumerator OnInitialize()
    {
      yield return base.OnInitialize();
      // Sibling agencies are fetched after base initialization. The passes and the fleet methods
      // rely on them, and OnRelease clears them.
      this.departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
      this.departmentOfLabour = base.Empire.GetAgency<DepartmentOfLabour>();
      base.Empire.RegisterPass("GameServerState_Turn_Begin", "MoveEntities", this.GameServerState_Turn_Begin_MoveEntities, new string[0]);
      base.Empire.RegisterPass("GameClientState_Turn_End", "ResetMovementPoints", this.GameClientState_Turn_End_ResetMovementPoints, new string[0]);
      // Two passes share GameServerState_Turn_Finished, and the go-to pass is registered before
      // the wait pass.
      base.Empire.RegisterPass("GameServerState_Turn_Finished", "ContinueGoToInstruction", this.GameServerState_Turn_Finished_ContinueGoToInstruction, new string[0]);
      base.Empire.RegisterPass("GameServerState_Turn_Finished", "WaitForEntitiesMovements", this.GameServerState_Turn_Finished_WaitForEntitiesMovements, new string[0]);
      yield break;
    }

    protected override void OnRelease()
    {
      base.OnRelease();
      this.departmentOfDefense = null;
      this.departmentOfLabour = null;
    }
    #endregion

    #region Passes
    private IEnumerator GameClientState_Turn_End_ResetMovementPoints(string context, string name)
    {
      // SpentMovement goes back to 0 for every ship, hero included, in every fleet and every
      // hangar.
      for (int i = 0; i < this.departmentOfDefense.Fleets.Count; i++)
      {
        Fleet fleet = this.departmentOfDefense.Fleets[i];
        foreach (Ship fleetShip in fleet.ShipsIncludingHero)
        {
          fleetShip.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, 0f);
        }
      }
      foreach (KeyValuePair<GameEntityGUID, Hangar> keyValuePair in this.departmentOfDefense.HangarsByGameEntityGUID)
      {
        Hangar value = keyValuePair.Value;
        foreach (Ship hangarShip in value.ShipsIncludingHero)
        {
          hangarShip.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, 0f);
        }
      }
      yield break;
    }

    private IEnumerator GameServerState_Turn_Finished_ContinueGoToInstruction(string context, string name)
    {
      this.ContinueAllFleetsMovement();
      bool movementsFinished = false;
      while (!movementsFinished)
      {
        // Yields one frame before each check. The pass keeps waiting while any fleet awaits an
        // auto-explore order or any MoveToFleetAction exists. Go-to actions are nudged with
        // Continue on each poll and keep the wait going while they are ready to move.
        yield return null;
        if (this.FleetGUIDsAwaitingAutoExploreOrder.Count > 0)
        {
        }
        else
        {
          movementsFinished = true;
          // The scan from the end stops at the first action that still needs time, so earlier
          // actions are not continued in that poll.
          for (int i = this.departmentOfLabour.EntityActions.Count - 1; i >= 0; i--)
          {
            EntityAction labourEntityAction = this.departmentOfLabour.EntityActions[i];
            if (labourEntityAction is MoveToFleetAction)
            {
              movementsFinished = false;
              break;
            }
            if (labourEntityAction is GoToFleetAction)
            {
              GoToFleetAction goToAction = (GoToFleetAction)labourEntityAction;
              goToAction.Continue();
              if (goToAction.IsReadyToMove)
              {
                movementsFinished = false;
                break;
              }
            }
          }
        }
      }
      yield break;
    }

    private IEnumerator GameServerState_Turn_Begin_MoveEntities(string context, string name)
    {
      // Skips when this turn's moves were already sent before the flag was last cleared.
      if (this.hasMovedEntities)
      {
        yield break;
      }
      for (int i = 0; i < this.departmentOfDefense.Probes.Count; i++)
      {
        Probe probe = this.departmentOfDefense.Probes[i];
        Game.AssertNotNull(probe);
        // Entities that are already moving are left alone; idle ones get a new move with start set
        // to false.
        if (!probe.IsMoving)
        {
          this.MoveProbe(probe, false);
        }
      }
      for (int i = 0; i < this.departmentOfDefense.ObliteratorProjectiles.Count; i++)
      {
        ObliteratorProjectile obliteratorProjectile = this.departmentOfDefense.ObliteratorProjectiles[i];
        Game.AssertNotNull(obliteratorProjectile);
        if (!obliteratorProjectile.IsMoving)
        {
          this.MoveObliteratorProjectile(obliteratorProjectile, false);
        }
      }
      // Cleared again by WaitForEntitiesMovements once no probe or projectile move actions remain.
      this.hasMovedEntities = true;
      yield break;
    }

    private IEnumerator GameServerState_Turn_Finished_WaitForEntitiesMovements(string context, string name)
    {
      bool movementsFinished = false;
      while (!movementsFinished)
      {
        // Polls one frame at a time until labour holds no MoveToProbeAction and no
        // MoveToObliteratorProjectileAction.
        yield return null;
        movementsFinished = true;
        for (int i = 0; i < this.departmentOfLabour.EntityActions.Count; i++)
        {
          EntityAction entityAction = this.departmentOfLabour.EntityActions[i];
          if (entityAction is MoveToProbeAction || entityAction is MoveToObliteratorProjectileAction)
          {
            movementsFinished = false;
            break;
          }
        }
      }
      this.hasMovedEntities = false;
      yield break;
    }
    #endregion
}
