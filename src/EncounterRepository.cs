/*
 * Keeps every registered Encounter by GUID and mirrors each registration in the game entity
 * repository, which is held through a weak reference and used only while alive. Register and
 * Unregister raise EncounterRepositoryChange; ClearEncounters disposes and drops finished
 * encounters up to a given turn and then raises EncounterRepositoryCleared. Releasing disposes
 * whatever remains.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class EncounterRepository : GameAncillary, IEncounterRepositoryService, IService, IRepositoryService<Encounter>, IEnumerable<Encounter>, IEnumerable
{
    public event EventHandler<EncounterRepositoryChangeEventArgs> EncounterRepositoryChange;
    public event EventHandler<EventArgs> EncounterRepositoryCleared;
    public int EncountersCount
    {
        get
        {
            return this.encountersByGUID.Count;
        }
    }
    public IEnumerable<Encounter> Encounters
    {
        get
        {
            return this.encountersByGUID.Values;
        }
    }
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        // Yields until the game entity repository service exists, since registrations here are
        // forwarded to it.
        while (Services.GetService<IGameEntityRepositoryService>() == null)
        {
            yield return null;
        }
        this.gameEntityRepositoryService = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
        serviceContainer.AddService<IEncounterRepositoryService>(this);
        yield break;
    }
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);
        serviceContainer.RemoveService<IEncounterRepositoryService>();
    }
    public bool TryGetValue(GameEntityGUID guid, out Encounter encounter)
    {
        encounter = null;
        return this.encountersByGUID.TryGetValue(guid, out encounter);
    }
    /// <summary>
    /// An encounter is disposed when its turn is at or before gameTurn, it is Finished, and it is
    /// not the current manual galaxy encounter; with gameTurn 5, a finished turn-5 encounter goes
    /// and a finished turn-6 one stays. GUIDs are collected first and removed after the loop,
    /// because removing from the dictionary while enumerating it throws. The Cleared event fires
    /// even when nothing was removed.
    /// </summary>
    public void ClearEncounters(int gameTurn)
    {
        foreach (Encounter current in this.encountersByGUID.Values)
        {
            if (current.GameTurn <= gameTurn && current.State == EncounterState.Finished && (!(GalaxyEncounter.CurrentManualGalaxyEncounter != null) || GalaxyEncounter.CurrentManualGalaxyEncounter.Encounter != current))
            {
                if (this.gameEntityRepositoryService.IsAlive)
                {
                    this.gameEntityRepositoryService.Target.Unregister(current.GUID);
                }
                this.encountersToRemove.Add(current.GUID);
                current.Dispose();
            }
        }
        for (int i = 0; i < this.encountersToRemove.Count; i++)
        {
            this.encountersByGUID.Remove(this.encountersToRemove[i]);
        }
        this.encountersToRemove.Clear();
        this.OnEncounterRepositoryCleared();
    }
    public void Register(Encounter instance)
    {
        if (instance == null)
        {
            throw new ArgumentNullException("instance");
        }
        // Dictionary.Add throws for a GUID already registered, before anything is forwarded or
        // announced.
        this.encountersByGUID.Add(instance.GUID, instance);
        if (this.gameEntityRepositoryService.IsAlive)
        {
            ((IRepositoryService<IGameEntity>)this.gameEntityRepositoryService.Target).Register(instance);
        }
        this.OnEncounterRepositoryChange(EncounterRepositoryChangeAction.Add, (ulong)instance.GUID);
    }
    public void Unregister(Encounter instance)
    {
        if (instance == null)
        {
            throw new ArgumentNullException("instance");
        }
        // Only an encounter that was actually present is forwarded and announced.
        if (this.encountersByGUID.Remove(instance.GUID))
        {
            if (this.gameEntityRepositoryService.IsAlive)
            {
                ((IRepositoryService<IGameEntity>)this.gameEntityRepositoryService.Target).Unregister(instance);
            }
            this.OnEncounterRepositoryChange(EncounterRepositoryChangeAction.Remove, (ulong)instance.GUID);
        }
    }
    public IEnumerator<Encounter> GetEnumerator()
    {
        return this.encountersByGUID.Values.GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.encountersByGUID.Values.GetEnumerator();
    }
    protected override void Releasing()
    {
        // Disposes encounters without unregistering them from the game entity repository.
        base.Releasing();
        if (this.encountersByGUID != null)
        {
            foreach (Encounter current in this.encountersByGUID.Values)
            {
                if (current != null)
                {
                    current.Dispose();
                }
            }
        }
        if (this.encountersByGUID != null)
        {
            this.encountersByGUID.Clear();
        }
    }
    private void OnEncounterRepositoryChange(EncounterRepositoryChangeAction action, ulong encounterGUID)
    {
        if (this.EncounterRepositoryChange != null)
        {
            this.EncounterRepositoryChange(this, new EncounterRepositoryChangeEventArgs(action, encounterGUID));
        }
    }
    private void OnEncounterRepositoryCleared()
    {
        if (this.EncounterRepositoryCleared != null)
        {
            this.EncounterRepositoryCleared(this, new EventArgs());
        }
    }
    private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepositoryService;
    private Dictionary<GameEntityGUID, Encounter> encountersByGUID = new Dictionary<GameEntityGUID, Encounter>();
    /// <summary>
    /// Reused buffer for ClearEncounters; emptied at the end of each call.
    /// </summary>
    private List<GameEntityGUID> encountersToRemove = new List<GameEntityGUID>();
}
