/*
 * Extends the garrison view for a Hangar. Ignite parents the object to the view of the hangar's
 * game node at a fixed angle, then subscribes to docked-entity, hangar-composition and
 * active-player changes. It then sets the empire glow colour and the visibility. Each of these
 * events leads to RefreshVisibility, which shows the hangar only when it holds ships, no
 * unattached fleet of the same empire is docked at the node, and the player may see it. SetVisible
 * toggles the game object and keeps a registry of visible hangars in step, and Release removes
 * every subscription before the base release.
 */
using Cyrotor;
using UnityEngine;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Game;
using System.Collections;
using Cyrotor.Unity.Framework;
using System.ComponentModel;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;

public class GalaxyHangar : GalaxyGarrison
{
    /// <summary>
    /// The 45 initializer is replaced in the static constructor by a registry value, which defaults
    /// to 120 when none is stored.
    /// </summary>
    static private readonly float HangarAngleInDeg = 45f;

    private IPlayerControllerRepositoryService playerControllerRepositoryService;

    private ColonizedStarSystem colonizedStarSystem;

    static GalaxyHangar()
    {
        HangarAngleInDeg = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("View/Galaxy/GalaxyHangar/HangarAngle", 120f);
    }
    
    public Hangar Hangar
    {
        get;
        private set;
    }

    protected GameNode Node
    {
        get;
        private set;
    }

    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        yield return base.Ignite(gameEntity);

        this.Hangar = gameEntity as Hangar;
        View.AssertNotNull(this.Hangar);

        // Cached because RefreshVisibility reads the node's docked entities and visibility, and
        // Release must unsubscribe from the same node.
        Node = this.Hangar.GetGameNode();

        IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
        View.AssertNotNull(galaxyEntityFactoryService);

        GameObject nodeObject = null;
        // If the node's view is not registered yet, the hangar is left unplaced with only a
        // warning; nothing here retries the placement.
        if (galaxyEntityFactoryService.TryGetValue(Node.GUID, out nodeObject))
        {
            Place(nodeObject, HangarAngleInDeg);
        }
        else
        {
            View.LogWarning("[Dock] GalaxyHangar #{0}'s GameNode has not been registered yet.", this.Hangar.GUID);
        }

        this.playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
        View.AssertNotNull(this.playerControllerRepositoryService);

        // All three subscriptions are removed again in Release.
        this.playerControllerRepositoryService.ActivePlayerControllerChange += this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
        Node.OnDockedEntitiesCollectionChanged += this.GameNode_OnDockedEntitiesCollectionChanged;
        this.Hangar.CompositionChanged += this.Hangar_CompositionChanged;

        this.RefreshEmpireColor();
        this.RefreshVisibility();
    }

    public override void Release(UnbindType unbindType)
    {
        if (Node != null)
        {
            Node.OnDockedEntitiesCollectionChanged -= GameNode_OnDockedEntitiesCollectionChanged;
            Node = null;
        }

        if (this.Hangar != null)
        {
            this.Hangar.CompositionChanged -= this.Hangar_CompositionChanged;
            this.Hangar = null;
        }

        this.colonizedStarSystem = null;

        if (this.playerControllerRepositoryService != null)
        {
            this.playerControllerRepositoryService.ActivePlayerControllerChange -= this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
            this.playerControllerRepositoryService = null;
        }

        base.Release(unbindType);
    }

    public void Place(GameObject nodeObject, float angle)
    {
        // Parents to the node view, sets a world yaw of the given angle, then offsets along that
        // facing. With localScale.x 1 the offset is forward times -5.0, and with scale 3 it is
        // -4.0, so larger hangars sit nearer the node.
        this.Transform.parent = nodeObject.transform;
        this.Transform.eulerAngles = new Vector3(0f, angle, 0f);
        this.Transform.localPosition = this.Transform.forward * (-5.5f + 0.5f * this.Transform.localScale.x);
    }

    public void RefreshVisibility()
    {
        // A hangar without ships is always hidden, before any docking or player check.
        if (this.Hangar.Ships == null || this.Hangar.Ships.Count == 0)
        {
            SetVisible(false);
            return;
        }

        Empire empire = this.Hangar.Empire;

        // A docked fleet of the same empire that is not attached to the system hides the hangar.
        // Other-empire fleets and attached fleets are skipped.
        for (int index = 0; index < Node.DockedEntities.Count; index++)
        {
            Fleet fleet = Node.DockedEntities[index] as Fleet;
            if (fleet.Empire != empire)
            {
                continue;
            }

            if (fleet.IsAttachedToSystem)
            {
                continue;
            }

            SetVisible(false);
            return;
        }

        View.AssertNotNull(Node);

        // The player's own hangars are shown once the checks above pass; other empires' hangars
        // depend on what the player can see.
        Empire playerEmpire = Gui.PlayerEmpire;
        if (empire == playerEmpire)
        {
            SetVisible(true);
            return;
        }

        // For a hidden star system, the system's visibility to the player decides; otherwise the
        // node's does, and both need at least the Visible layer.
        RetrieveColonizedStarSystemIFN();
        View.AssertNotNull(colonizedStarSystem);

        if (colonizedStarSystem.IsHiddenSystem)
        {
            SetVisible(colonizedStarSystem.Visibility[playerEmpire] >= EntityVisibility.Layer.Visible);
        }
        else
        {
            SetVisible(Node.Visibility[playerEmpire] >= EntityVisibility.Layer.Visible);
        }
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();

        // Draws one downward ray per ship, spread along the camera's right axis. With 3 ships,
        // index - 3/2 uses integer division and gives -1, 0, 1, which becomes offsets of -1/3, 0
        // and 1/3.
        Camera camera = Camera.current;
        if (camera.name == "Default Camera")
        {
            Gizmos.color = Color.Lerp(Gizmos.color, Color.white, 0.5f);
            Vector3 shipPosition = this.Transform.position + Vector3.up * 2.2f;
            Vector3 right = camera.transform.right;
            for (int index = 0, length = this.Hangar.Ships.Count; index < length; index++)
            {
                Vector3 shipOffset = right * (float)(index - length / 2) / (float)length;
                Gizmos.DrawRay(shipPosition + shipOffset, Vector3.down);
            }
        }
    }

    /// <summary>
    /// Docking and undocking can change the same-empire fleet test, so visibility is re-evaluated.
    /// </summary>
    private void GameNode_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        View.AssertNotNull(this.Hangar);
        RefreshVisibility();
    }

    /// <summary>
    /// A change of ships can cross the empty-hangar rule.
    /// </summary>
    private void Hangar_CompositionChanged(object sender, System.EventArgs e)
    {
        View.AssertNotNull(this.Hangar);
        RefreshVisibility();
    }

    /// <summary>
    /// Sets the glow colour on every DashedMeshRenderer below this object, inactive ones included.
    /// Nothing changes while the hangar has no empire.
    /// </summary>
    private void RefreshEmpireColor() 
    {
        Empire empire = this.Hangar != null ? this.Hangar.Empire : null;
        if (empire != null)
        {
            DashedMeshRenderer[] dashedMeshRenderers = base.gameObject.GetComponentsInChildren<DashedMeshRenderer>(true);
            for (int i = 0; i < dashedMeshRenderers.Length; i++)
            {
                DashedMeshRenderer dashedMeshRenderer = dashedMeshRenderers[i];
                dashedMeshRenderer.MaterialPropertyBlock.SetColor(DashedMeshRenderer.GlowColorMaterialPropertyId, empire.Color);
            }
        }
    }

    private void SetVisible(bool visible)
    {
        IVisibleGalaxyHangarRepositoryService visibilityService = Services.GetService<IVisibleGalaxyHangarRepositoryService>();
        Gui.AssertNotNull(visibilityService);

        // Acts only on a real change, so the service sees exactly one Register or Unregister per
        // transition; the active flag doubles as the visible state.
        if (visible && !this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
            visibilityService.Register(this);
        }
        else if (!visible && this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(false);
            visibilityService.Unregister(this);
        }
    }

    /// <summary>
    /// Looks up the system once by the hangar's empire and node position and keeps it. If none is
    /// found, the field stays null and the next call tries again.
    /// </summary>
    private void RetrieveColonizedStarSystemIFN()
    {
        if (colonizedStarSystem != null)
        {
            return;
        }

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        View.AssertNotNull(colonizedStarSystemRepositoryService);

        colonizedStarSystemRepositoryService.TryGetValue(Hangar.Empire, Hangar.NodePosition, out colonizedStarSystem);
    }

    /// <summary>
    /// Visibility depends on the current player empire, so both colour and visibility are
    /// recomputed when the active player changes.
    /// </summary>
    private void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
    {
        View.AssertNotNull(this.Hangar);
        View.AssertNotNull(this.Hangar.Empire);

        this.RefreshEmpireColor();
        this.RefreshVisibility();
    }
}
