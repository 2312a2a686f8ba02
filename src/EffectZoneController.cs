/*
 * Decides which entities lie inside each provider's effect zone and broadcasts the changes as an
 * order. It tracks providers and targets as they enter and leave the game entity repository,
 * marking new ones dirty. ServerUpdate tests dirty provider and target pairs by planar distance
 * against the zone radius, updates the zone's ServerTargets list, and queues AddToZone, Refresh or
 * RemoveFromZone operations into one pending order. That order is posted through the player
 * controller with id "server" at most once per half second, and dirty flags are cleared at the end
 * of each completed pass.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class EffectZoneController : GameAncillary, IServerEffectZoneService, IService
{
    private const double SendOrderFrequency = 2.0;
    private IGameEntityRepositoryService gameEntityRepositoryService;
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    private List<IEffectZoneProvider> effectZoneProviders = new List<IEffectZoneProvider>();
    private List<IEffectZoneTarget> effectZoneTargets = new List<IEffectZoneTarget>();
    /// <summary>
    /// Minimum gap between two posted orders; operations found in between stay in the pending order
    /// and are sent together.
    /// </summary>
    private readonly TimeSpan deltaSendOrder = TimeSpan.FromSeconds(0.5);
    /// <summary>
    /// Pending order that collects operations across calls; it is set to null once posted and
    /// recreated at the start of the next ServerUpdate.
    /// </summary>
    private OrderUpdateEffectZone orderUpdateEffectZone = new OrderUpdateEffectZone();
    /// <summary>
    /// Read once from the session while binding; decides whether a removed target is also pruned
    /// from ServerTargets.
    /// </summary>
    private bool isHosting;
    private DateTime lastSendOrder;
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        // Services are bound in sequence; the repository subscription below needs
        // gameEntityRepositoryService to have been set by its binding callback.
        yield return base.BindServices(serviceContainer);
        yield return base.BindService<ISessionService>(delegate(ISessionService service)
        {
            this.isHosting = service.Session.IsHosting;
        });
        yield return base.BindService<IGameEntityRepositoryService>(delegate(IGameEntityRepositoryService service)
        {
            this.gameEntityRepositoryService = service;
        });
        yield return base.BindService<IPlayerControllerRepositoryService>(delegate(IPlayerControllerRepositoryService service)
        {
            this.playerControllerRepositoryService = service;
        });
        this.gameEntityRepositoryService.GameEntityRepositoryChange += new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryService_GameEntityRepositoryChange);
        // Starting the timer here means the first order cannot be posted until half a second after
        // binding.
        this.lastSendOrder = DateTime.Now;
        serviceContainer.AddService<IServerEffectZoneService>(this);
        yield break;
    }
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        serviceContainer.RemoveService<IServerEffectZoneService>();
        base.UnbindServices(serviceContainer);
    }
    public void ServerUpdate()
    {
        // Recreates the order dropped after the previous post, so each posted order holds only
        // operations found since then.
        if (this.orderUpdateEffectZone == null)
        {
            this.orderUpdateEffectZone = new OrderUpdateEffectZone();
        }
        // Computed once so that a clean zone is skipped entirely when no target is dirty.
        bool anyTargetDirty = false;
        for (int i = 0; i < this.effectZoneTargets.Count; i++)
        {
            if (this.effectZoneTargets[i].EffectZoneTargetDirty)
            {
                anyTargetDirty = true;
                break;
            }
        }
        for (int j = 0; j < this.effectZoneProviders.Count; j++)
        {
            IEffectZoneProvider effectZoneProvider = this.effectZoneProviders[j];
            EffectZone effectZone = effectZoneProvider.EffectZone;
            if (effectZone != null)
            {
                float effectZoneRadius = effectZone.EffectZoneRadius;
                if (effectZoneRadius > 0f)
                {
                    // Pairs are examined only when either side is dirty: a dirty zone (new radius
                    // or new provider) rechecks every target, while a clean zone rechecks only
                    // dirty targets.
                    if (effectZone.EffectZoneDirty || anyTargetDirty)
                    {
                        for (int k = 0; k < this.effectZoneTargets.Count; k++)
                        {
                            IEffectZoneTarget effectZoneTarget = this.effectZoneTargets[k];
                            if (effectZoneTarget.EffectZoneTargetDirty || effectZone.EffectZoneDirty)
                            {
                                float deltaX = effectZoneProvider.GalaxyPosition.X - effectZoneTarget.GalaxyPosition.X;
                                float deltaY = effectZoneProvider.GalaxyPosition.Y - effectZoneTarget.GalaxyPosition.Y;
                                // Squared distances avoid a square root: provider at (0,0), target
                                // at (3,4) and radius 5 give 25 <= 25, so the target is inside; a
                                // target at (4,4) gives 32 > 25 and is outside. Only X and Y are
                                // compared.
                                bool isInRange = deltaX * deltaX + deltaY * deltaY <= effectZoneRadius * effectZoneRadius;
                                bool isAlreadyTarget = effectZone.ServerTargets.Contains(effectZoneTarget);
                                if (isInRange)
                                {
                                    if (!isAlreadyTarget)
                                    {
                                        this.orderUpdateEffectZone.Operations.Add(new OrderUpdateEffectZone.EffectZoneOperation(effectZoneProvider.GUID, effectZoneTarget.GUID, OrderUpdateEffectZone.EffectZoneOperation.OperationType.AddToZone));
                                        effectZone.ServerTargets.Add(effectZoneTarget);
                                    }
                                    else
                                    {
                                        // A dirty target already inside gets a Refresh operation
                                        // instead of a second add; an entity that is both the
                                        // provider and the target never gets one.
                                        if (effectZoneTarget.EffectZoneTargetDirty && effectZoneTarget != effectZoneProvider)
                                        {
                                            this.orderUpdateEffectZone.Operations.Add(new OrderUpdateEffectZone.EffectZoneOperation(effectZoneProvider.GUID, effectZoneTarget.GUID, OrderUpdateEffectZone.EffectZoneOperation.OperationType.Refresh));
                                        }
                                    }
                                }
                                else
                                {
                                    if (isAlreadyTarget)
                                    {
                                        this.orderUpdateEffectZone.Operations.Add(new OrderUpdateEffectZone.EffectZoneOperation(effectZoneProvider.GUID, effectZoneTarget.GUID, OrderUpdateEffectZone.EffectZoneOperation.OperationType.RemoveFromZone));
                                        effectZone.ServerTargets.Remove(effectZoneTarget);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A zero or negative radius empties the zone: every server target gets a
                    // RemoveFromZone operation and the list is cleared, regardless of the dirty
                    // flags.
                    if (effectZoneProvider.EffectZone.ServerTargets.Count > 0)
                    {
                        List<IEffectZoneTarget> serverTargets = effectZoneProvider.EffectZone.ServerTargets;
                        for (int k = 0; k < effectZoneProvider.EffectZone.ServerTargets.Count; k++)
                        {
                            this.orderUpdateEffectZone.Operations.Add(new OrderUpdateEffectZone.EffectZoneOperation(effectZoneProvider.GUID, serverTargets[k].GUID, OrderUpdateEffectZone.EffectZoneOperation.OperationType.RemoveFromZone));
                        }
                        effectZoneProvider.EffectZone.ServerTargets.Clear();
                    }
                }
            }
        }
        // Both conditions must hold; otherwise operations keep accumulating in the same order for
        // a later call.
        if (this.orderUpdateEffectZone.Operations.Count > 0 && DateTime.Now - this.lastSendOrder > this.deltaSendOrder)
        {
            PlayerController playerControllerById = ((IPlayerControllerRepositoryControl)this.playerControllerRepositoryService).GetPlayerControllerById("server");
            if (playerControllerById == null)
            {
                global::Game.LogError("IVisibilityService.ServerFlushUpdateOrder() has been called, but no server PlayerController is available.", new object[0]);
                return;
            }
            playerControllerById.PostOrder(this.orderUpdateEffectZone);
            // The posted order is handed off, so the next call builds a new one instead of reusing
            // this instance.
            this.orderUpdateEffectZone = null;
            this.lastSendOrder = DateTime.Now;
        }
        // Flags are cleared whether or not an order was posted, so each change is detected in one
        // pass while its operations wait in the pending order.
        for (int l = 0; l < this.effectZoneProviders.Count; l++)
        {
            EffectZone clearedEffectZone = this.effectZoneProviders[l].EffectZone;
            if (clearedEffectZone != null)
            {
                clearedEffectZone.EffectZoneDirty = false;
            }
        }
        for (int m = 0; m < this.effectZoneTargets.Count; m++)
        {
            this.effectZoneTargets[m].EffectZoneTargetDirty = false;
        }
    }
    protected override void Releasing()
    {
        if (this.gameEntityRepositoryService != null)
        {
            this.gameEntityRepositoryService.GameEntityRepositoryChange -= new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryService_GameEntityRepositoryChange);
            this.gameEntityRepositoryService = null;
        }
        this.playerControllerRepositoryService = null;
        this.effectZoneProviders.Clear();
        this.effectZoneTargets.Clear();
        base.Releasing();
    }
    /// <summary>
    /// Keeps the provider and target lists in step with the repository. One entity can be both
    /// provider and target and then lands in both lists.
    /// </summary>
    private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        switch (e.Action)
        {
            case GameEntityRepositoryChangeAction.Add:
            {
                IGameEntity gameEntity;
                if (!this.gameEntityRepositoryService.TryGetValue(e.GameEntityGuid, out gameEntity))
                {
                    global::Game.LogError("Game entity {0} not found in repository.", new object[]
                    {
                        e.GameEntityGuid
                    });
                    return;
                }
                IEffectZoneProvider addedProvider = gameEntity as IEffectZoneProvider;
                IEffectZoneTarget addedTarget = gameEntity as IEffectZoneTarget;
                if (addedProvider != null)
                {
                    this.effectZoneProviders.Add(addedProvider);
                    if (addedProvider.EffectZone != null)
                    {
                        // Marking new entries dirty makes the next ServerUpdate test them against
                        // every target or every zone.
                        addedProvider.EffectZone.EffectZoneDirty = true;
                    }
                }
                if (addedTarget != null)
                {
                    this.effectZoneTargets.Add(addedTarget);
                    addedTarget.EffectZoneTargetDirty = true;
                }
                break;
            }
            case GameEntityRepositoryChangeAction.Remove:
            {
                // A removed target is first taken out of every zone, which unapplies its effects;
                // ServerTargets is pruned only when hosting.
                for (int i = 0; i < this.effectZoneTargets.Count; i++)
                {
                    IEffectZoneTarget removedTarget = this.effectZoneTargets[i];
                    if (removedTarget.GUID == e.GameEntityGuid)
                    {
                        for (int j = 0; j < this.effectZoneProviders.Count; j++)
                        {
                            EffectZone providerEffectZone = this.effectZoneProviders[j].EffectZone;
                            if (providerEffectZone != null)
                            {
                                if (this.isHosting)
                                {
                                    providerEffectZone.ServerTargets.Remove(removedTarget);
                                }
                                providerEffectZone.RemoveTarget(removedTarget);
                            }
                        }
                        this.effectZoneTargets.RemoveAt(i);
                        break;
                    }
                }
                // A removed provider unapplies its effects from all its targets before it is
                // dropped from the list.
                for (int k = 0; k < this.effectZoneProviders.Count; k++)
                {
                    IEffectZoneProvider removedProvider = this.effectZoneProviders[k];
                    if (removedProvider.GUID == e.GameEntityGuid && removedProvider.EffectZone != null)
                    {
                        removedProvider.EffectZone.ClearTargets();
                        this.effectZoneProviders.RemoveAt(k);
                        return;
                    }
                }
                break;
            }
            default:
            {
                return;
            }
        }
    }
}
