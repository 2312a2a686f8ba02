/*
 * Exposes the GalaxyGarrison on the same game object as a container holding just that one
 * garrison, with its empire read from the garrison. Awake binds it and raises
 * GalaxyGarrisonsCollectionChanged with Add; Release raises Remove before dropping it.
 * LinkedContainer is null here and can be overridden by subclasses.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;

public class GalaxyGarrisonCursorTarget : GalaxyEntityCursorTarget<GalaxyGarrison>, IGalaxyGarrisonContainer, IEmpireProvider
{
    public event CollectionChangeEventHandler GalaxyGarrisonsCollectionChanged;

    public GalaxyGarrison GalaxyGarrison { get; private set; }

    public Empire Empire
    {
        get
        {
            if (this.GalaxyGarrison != null && this.GalaxyGarrison.Garrison != null)
            {
                return this.GalaxyGarrison.Garrison.Empire;
            }
            return null;
        }
    }

    public virtual IGalaxyGarrisonContainer LinkedContainer
    {
        get { return null; }
    }

    public IEnumerable<GalaxyGarrison> GalaxyGarrisons
    {
        get
        {
            if (this.GalaxyGarrison != null)
            {
                yield return this.GalaxyGarrison;
            }
            yield break;
        }
    }

    /// <summary>
    /// Non-garrison targets give -1. When both empires are known and differ, the result is the
    /// reversed empire order; the same empire or an unknown one compares as equal.
    /// </summary>
    public override int CompareTo(object other)
    {
        var otherGalaxyGarrisonCursorTarget = other as GalaxyGarrisonCursorTarget;
        if (otherGalaxyGarrisonCursorTarget == null)
        {
            return -1;
        }
        if (otherGalaxyGarrisonCursorTarget.Empire != null 
            && this.Empire != null 
            && otherGalaxyGarrisonCursorTarget.Empire != this.Empire)
        {
            return -this.Empire.CompareTo(otherGalaxyGarrisonCursorTarget.Empire);
        }
        return 0;
    }

    public override void Release()
    {
        // Raised while GalaxyGarrison is still set, so handlers receive the element being removed.
        this.OnGalaxyGarrisonsCollectionChanged(CollectionChangeAction.Remove, this.GalaxyGarrison);
        this.GalaxyGarrison = null;
        base.Release();
    }

    #region Protected and Internal Methods

    protected override void Awake()
    {
        base.Awake();
        this.GalaxyGarrison = this.Entity;
        this.OnGalaxyGarrisonsCollectionChanged(CollectionChangeAction.Add, this.GalaxyGarrison);
    }

    #endregion

    #region Private Methods

    private void OnGalaxyGarrisonsCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        if (this.GalaxyGarrisonsCollectionChanged != null)
        {
            this.GalaxyGarrisonsCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    #endregion
}
