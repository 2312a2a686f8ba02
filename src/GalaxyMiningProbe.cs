/*
 * Places a mining probe marker in the galaxy view on top of the planet it mines, and shows or
 * hides it based on what the active player's empire can see of the probe. Ignite binds the view to
 * a MiningProbe game entity. It subscribes to the probe's visibility layer changes and to active
 * player changes, and both events lead to RefreshVisibility. While the marker is active, Update
 * copies the planet's position every frame. Release removes both subscriptions and clears the
 * probe reference.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GalaxyMiningProbe : GalaxyEntity, IGalaxyEntityWithCulling, IComparable, IComparable<GalaxyMiningProbe>
{
    #region Fields
    Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;
    GalaxyPlanet galaxyPlanet;
    #endregion

    #region Properties.

    public Transform Transform { get; private set; }

    /// <summary>
    /// Culling treats this marker as static, with a fixed bounding sphere radius of 0.1.
    /// </summary>
    bool IGalaxyEntityWithCulling.Static
    {
        get
        {
            return true;
        }
    }

    float IGalaxyEntityWithCulling.BoundingSphereRadius
    {
        get
        {
            return 0.1f;
        }
    }

    int IGalaxyEntityWithCulling.InternalIndex { get; set; }

    public bool Visible { get; set; }
    
    public MiningProbe MiningProbe { get; private set; }
    #endregion

    /// <summary>
    /// Order matters: MiningProbe and the repository must be set before RefreshVisibility, and
    /// galaxyPlanet must be resolved before Update, which reads the planet's transform.
    /// </summary>
    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        // The base binding runs to completion before any probe-specific setup starts.
        yield return base.Ignite(gameEntity);

        this.MiningProbe = gameEntity as MiningProbe;
        // Binding to any other entity type throws instead of continuing, so later code can rely on
        // MiningProbe being set.
        if (this.MiningProbe == null)
        {
            throw new NullReferenceException("The game entity is not a MiningProbe.");
        }

        this.Transform = this.transform;
        // This is only the starting position; once Update runs while the marker is active, it is
        // replaced by the planet's position.
        this.Transform.position = this.MiningProbe.GalaxyPosition;

        this.playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        Game.Assert(this.playerControllerRepository != null && this.playerControllerRepository.IsAlive);

        this.MiningProbe.Visibility.OnLayerChanged += this.EntityVisibility_OnLayerChanged;

        this.playerControllerRepository.Target.ActivePlayerControllerChange += this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;

        DashedMeshRenderer dashedMeshRenderer = this.transform.GetComponentInChildren<DashedMeshRenderer>();
        // The dashed mesh glow is tinted with the owning empire's color, but only when such a
        // child renderer exists.
        if (dashedMeshRenderer != null)
        {
            dashedMeshRenderer.MaterialPropertyBlock.SetColor(DashedMeshRenderer.GlowColorMaterialPropertyId, this.MiningProbe.Empire.Color);
        }

        // The marker follows the GalaxyPlanet view of the mined planet, not the probe's own
        // coordinates.
        GalaxyEntity guiEntity = GalaxyEntity.GetGalaxyEntity(this.MiningProbe.Planet);
        galaxyPlanet = guiEntity as GalaxyPlanet;
        View.AssertNotNull(galaxyPlanet);
        
        this.RefreshVisibility();

        this.Update();
    }
    
    public override void Release(GalaxyEntity.UnbindType unbindType)
    {
        base.Release(unbindType);

        // Each guard lets Release run even when Ignite stopped early or the repository service is
        // gone.
        if (this.playerControllerRepository != null && this.playerControllerRepository.IsAlive)
        {
            this.playerControllerRepository.Target.ActivePlayerControllerChange -= this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;
        }
        
        if (this.MiningProbe != null)
        {
            this.MiningProbe.Visibility.OnLayerChanged -= this.EntityVisibility_OnLayerChanged;
            this.MiningProbe = null;
        }
    }

    #region Comparison.
    public int CompareTo(object obj)
    {
        // The cast throws InvalidCastException for any argument that is not a GalaxyMiningProbe.
        return this.CompareTo((GalaxyMiningProbe)obj);
    }

    /// <summary>
    /// Orders by the probe's GUID, and views without a probe sort after those with one. For
    /// example, an unbound view compared with a bound one returns 1, and two unbound views return
    /// 0.
    /// </summary>
    public int CompareTo(GalaxyMiningProbe other)
    {
        if (this.MiningProbe == null && other.MiningProbe == null)
        {
            return 0;
        }

        if (this.MiningProbe == null)
        {
            return 1;
        }

        if (other.MiningProbe == null)
        {
            return -1;
        }
        
        return this.MiningProbe.GUID.CompareTo(other.MiningProbe.GUID);
    }
    #endregion

    #region Update
    /// <summary>
    /// Unity calls this every frame. It snaps the marker onto the planet only while active, and
    /// RefreshVisibility calls it directly so a newly shown marker is placed at once.
    /// </summary>
    private void Update()
    {
        if (this.gameObject.activeInHierarchy)
        {
            this.transform.position = this.galaxyPlanet.transform.position;
        }
    }
    #endregion

    #region Callbacks
    
    private void IPlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        this.RefreshVisibility();
    }

    private void EntityVisibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
    {
        this.RefreshVisibility();
    }

    private void RefreshVisibility()
    {
        // Reads the layer for the active player's empire, cast to MajorEmpire. Unknown and Known
        // hide the marker, while Exposed and Visible show it and reposition it. Any other layer
        // leaves the active state unchanged.
        switch (this.MiningProbe.Visibility[this.playerControllerRepository.Target.ActivePlayerController.Empire as global::MajorEmpire])
        {
            case EntityVisibility.Layer.Unknown:
            case EntityVisibility.Layer.Known:
                this.Transform.gameObject.SetActive(false);
                break;

            case EntityVisibility.Layer.Exposed:
            case EntityVisibility.Layer.Visible:
                this.Transform.gameObject.SetActive(true);
                this.Update();
                break;
        }
    }
    #endregion
}
