/*
 * Binds a galaxy-map object to an ObliteratorProjectile game entity, keeping its transform at the
 * projectile's galaxy position and showing or hiding it according to what the active player's
 * empire can see. Ignite casts the entity, places the transform, fetches the player controller
 * repository and subscribes to visibility-layer and active-player changes, and Release removes
 * both subscriptions. Update keeps the position in sync and, on its first run only, turns the
 * object along the projectile's direction and applies visibility. Instances sort by projectile
 * GUID, with unbound ones last.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Object related to an ObliteratorProjectile.
/// </summary>
public class GalaxyObliteratorProjectile : GalaxyEntity, IGalaxyEntityWithCulling, IComparable, IComparable<GalaxyObliteratorProjectile>
{
    #region Fields

    private IPlayerControllerRepositoryService playerControllerRepository;
    /// <summary>
    /// Reset to false in Ignite so that the next Update sets heading and visibility once.
    /// </summary>
    private bool firstUpdateDone = false;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the Transform component.
    /// </summary>
    public Transform Transform { get; private set; }

    /// <summary>
    /// Reported as non-static with a small fixed radius for culling.
    /// </summary>
    bool IGalaxyEntityWithCulling.Static
    {
        get
        {
            return false;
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

    /// <summary>
    /// Gets the ObliteratorProjectile.
    /// </summary>
    public ObliteratorProjectile ObliteratorProjectile { get; private set; }

    #endregion

    #region Methods

    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        yield return base.Ignite(gameEntity);

        // Any entity that is not an ObliteratorProjectile makes the coroutine throw here, before
        // any subscription is made.
        this.ObliteratorProjectile = gameEntity as ObliteratorProjectile;
        if (this.ObliteratorProjectile == null)
        {
            throw new NullReferenceException("The game entity is not a ObliteratorProjectile.");
        }

        this.Transform = this.gameObject.transform;
        this.Transform.position = this.ObliteratorProjectile.GalaxyPosition;

        this.playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();
        View.AssertNotNull(this.playerControllerRepository);

        this.ObliteratorProjectile.Visibility.OnLayerChanged += this.EntityVisibility_OnLayerChanged;
        this.playerControllerRepository.ActivePlayerControllerChange += this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;
        this.firstUpdateDone = false;
        // Unity does not call Update on an inactive object, so it is called directly here; its
        // RefreshVisibility may then activate the object.
        if (!this.gameObject.activeSelf)
        {
            this.Update();
        }
    }

    public override void Release(GalaxyEntity.UnbindType unbindType)
    {
        base.Release(unbindType);
        // Release can run before Ignite has fetched the repository, so each unsubscription is
        // guarded.
        if (playerControllerRepository != null)
        {
            this.playerControllerRepository.ActivePlayerControllerChange -= this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;
        }
        if (this.ObliteratorProjectile != null)
        {
            this.ObliteratorProjectile.Visibility.OnLayerChanged -= this.EntityVisibility_OnLayerChanged;
            // Clearing the reference makes CompareTo place this released instance after bound
            // ones.
            this.ObliteratorProjectile = null;
        }
    }

    public int CompareTo(object obj)
    {
        // An argument of any other type makes the cast throw InvalidCastException.
        return this.CompareTo((GalaxyObliteratorProjectile)obj);
    }

    /// <summary>
    /// A null projectile sorts last: a bound instance against a released one returns -1, and two
    /// released instances are equal.
    /// </summary>
    public int CompareTo(GalaxyObliteratorProjectile other)
    {
        if (this.ObliteratorProjectile == null && other.ObliteratorProjectile == null)
        {
            return 0;
        }
        if (this.ObliteratorProjectile == null)
        {
            return 1;
        }
        if (other.ObliteratorProjectile == null)
        {
            return -1;
        }
        return this.ObliteratorProjectile.GUID.CompareTo(other.ObliteratorProjectile.GUID);
    }

    private new void Update()
    {
        this.UpdatePosition();
        if (!firstUpdateDone)
        {
            var direction = ObliteratorProjectile.GetDirection();
            // Atan2(z, x) gives the heading from +x toward +z in degrees, and 90 minus it gives
            // Unity's yaw from +z: direction (1,0,0) gives angle 0 and yaw 90, facing +x, while
            // (0,0,1) gives angle 90 and yaw 0, facing +z.
            var angle = (float)(Math.Atan2(direction.z, direction.x) * 180 / Math.PI);
            this.Transform.eulerAngles = new Vector3(0f, 90 - angle, 0f);
            RefreshVisibility();
            firstUpdateDone = true;

        }

    }

    private void UpdatePosition()
    {
        this.Transform.position = this.ObliteratorProjectile.GalaxyPosition;
    }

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
        // Reads the layer for the active player's empire cast to MajorEmpire. Visible and Exposed
        // show the object and snap its position, Known and Unknown hide it, and any other layer
        // leaves it as it is.
        switch (this.ObliteratorProjectile.Visibility[this.playerControllerRepository.ActivePlayerController.Empire as MajorEmpire])
        {
            case EntityVisibility.Layer.Visible:
            case EntityVisibility.Layer.Exposed:
                {
                    this.Transform.gameObject.SetActive(true);
                    this.UpdatePosition();
                    break;
                }
            case EntityVisibility.Layer.Known:
            case EntityVisibility.Layer.Unknown:
                {
                    this.Transform.gameObject.SetActive(false);
                    break;
                }
        }
    }

    #endregion
}
