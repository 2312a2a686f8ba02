/*
 * Binds a view object to a Garrison game entity and makes it cullable. Ignite first runs the base
 * ignite, then rejects any entity that is not a Garrison, caches the transform and finds or adds a
 * cursor target. Release clears the garrison and releases the cursor target before the base
 * release runs. For culling it reports itself as never static, with a fixed bounding radius of
 * 0.1.
 */
using UnityEngine;
using System.Collections;
using Cyrotor.Unity.Game;

public class GalaxyGarrison : GalaxyEntity, IGalaxyEntityWithCulling
{
    private Transform myTransform;

    public GalaxyGarrisonCursorTarget CursorTarget
    {
        get;
        private set;
    }

    public Garrison Garrison
    {
        get;
        private set;
    }

    bool IGalaxyEntityWithCulling.Static
    {
        get { return false; }
    }

    float IGalaxyEntityWithCulling.BoundingSphereRadius
    {
        get { return 0.1f; }
    }

    /// <summary>
    /// Auto-property storage for the culling index; nothing in this class reads or writes it.
    /// </summary>
    int IGalaxyEntityWithCulling.InternalIndex
    {
        get;
        set;
    }

    public Transform Transform
    {
        get
        {
            return this.myTransform;
        }
    }

    public bool Visible { get; set; }

    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        yield return base.Ignite(gameEntity);

        this.Garrison = gameEntity as Garrison;
        if (this.Garrison == null)
        {
            throw new System.InvalidOperationException("The game entity is not a Garrison.");
        }

        this.myTransform = transform;
        this.CursorTarget = GetComponent<GalaxyGarrisonCursorTarget>();

        // A missing component is logged and a hangar cursor target is added in its place, so
        // CursorTarget is set once Ignite ends.
        if (this.CursorTarget == null)
        {
            View.LogError("The prefab {0} that contains a GalaxyHangar should have a GalaxyHangarCursorTarget", name);
            this.CursorTarget = gameObject.AddComponent<GalaxyHangarCursorTarget>();
        }
    }

    public override void Release(UnbindType unbindType)
    {
        this.Garrison = null;

        if (this.CursorTarget != null)
        {
            this.CursorTarget.Release();
            this.CursorTarget = null;
        }

        base.Release(unbindType);
    }

    protected override void OnDrawGizmosSelected() 
    {
        if (this.Garrison.Empire != null)
        {
            // Tints the selection gizmo with the owning empire's colour before the base class
            // draws it.
            Gizmos.color = this.Garrison.Empire.Color;
        }

        base.OnDrawGizmosSelected();
    }
}
