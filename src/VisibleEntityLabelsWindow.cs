/*
 * Keeps a pool of screen labels for game entities of the exact type a subclass names, and shows
 * those the subclass reports as visible. Services arrive asynchronously: the camera in Load, the
 * rest in OnGameCreated, where labels are made for existing entities and repository add and remove
 * events then bind or unbind them. Labels are never removed from the list; one whose Entity is
 * null is reused by the next binding. Culling is recomputed on Refresh and whenever the camera
 * moves, each time followed by a visibility and position pass.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

#endregion

public abstract class VisibleEntityLabelsWindow : GuiWindow
{
    #region Fields

    private readonly List<VisibleEntityLabel> entityLabels = new List<VisibleEntityLabel>();

    /// <summary>
    /// Camera position at the last culling pass in SpecificUpdate; since it starts at zero, a
    /// camera that begins exactly at the origin triggers no pass there until it moves.
    /// </summary>
    private Vector3 previousCameraPosition = Vector3.zero;

    public AgeTransform LabelsContainer;

    public Transform LabelPrefab;

    protected ICameraService cameraService;

    protected IGalaxyEntityCullingService galaxyEntityCullingService;

    protected IGameEntityRepositoryService entityRepositoryService;

    protected ILayerService layerService;

    protected IPlayerControllerRepositoryService playerControllerRepositoryService;

    private LabelMetaModifier[] metaModifiers;

    #endregion Fields

    #region Constructors and Destructors

    protected VisibleEntityLabelsWindow()
    {
    }

    #endregion Constructors and Destructors

    #region Public Properties

    public MajorEmpire LookingEmpire { get; private set; }

    public StaticString CurrentLayerDescriptor { get; private set; }

    #endregion Public Properties

    #region Properties

    protected abstract Type EntityType { get; }

    /// <summary>
    /// These three wrapper setters move the event handler from the old service to the new one, so
    /// assigning null, as OnGameReleasing does, detaches it and reassigning never subscribes twice.
    /// </summary>
    private ILayerService LayerService
    {
        get
        {
            return this.layerService;
        }

        set
        {
            if (this.layerService != null)
            {
                this.layerService.LayerDescriptorChanged -= this.LayerService_LayerDescriptorChanged;
            }

            this.layerService = value;
            if (this.layerService != null)
            {
                this.layerService.LayerDescriptorChanged += this.LayerService_LayerDescriptorChanged;
            }
        }
    }

    private IGameEntityRepositoryService GameEntityRepositoryService
    {
        get
        {
            return this.entityRepositoryService;
        }

        set
        {
            if (this.entityRepositoryService != null)
            {
                this.entityRepositoryService.GameEntityRepositoryChange -= this.EntityRepositoryService_GameEntityRepositoryChange;
            }

            this.entityRepositoryService = value;
            if (this.entityRepositoryService != null)
            {
                this.entityRepositoryService.GameEntityRepositoryChange += this.EntityRepositoryService_GameEntityRepositoryChange;
            }
        }
    }

    private IPlayerControllerRepositoryService PlayerControllerRepositoryService
    {
        get
        {
            return this.playerControllerRepositoryService;
        }
        set
        {
            if (playerControllerRepositoryService != null)
            {
                playerControllerRepositoryService.ActivePlayerControllerChange -= PlayerControllerRepository_ActivePlayerControllerChange;
            }

            playerControllerRepositoryService = value;
            if (playerControllerRepositoryService != null)
            {
                playerControllerRepositoryService.ActivePlayerControllerChange += PlayerControllerRepository_ActivePlayerControllerChange;
            }
        }
    }

    #endregion Properties

    #region Public Methods and Operators

    protected override void Awake()
    {
        base.Awake();

        // Gathered once here; GetComponentsInChildren without arguments skips inactive children,
        // so those modifiers are never animated.
        this.metaModifiers = this.gameObject.GetComponentsInChildren<LabelMetaModifier>();
    }

    #endregion Public Methods and Operators

    #region Methods

    protected abstract List<IGalaxyEntityWithCulling> GetVisibleEntities();

    protected override IEnumerator Load()
    {
        yield return base.Load();
        yield return Gui.WaitForServiceThenAssign<ICameraService>(service =>
        {
            this.cameraService = service;
        });
    }

    protected override void Unload()
    {
        this.cameraService = null;
        base.Unload();
    }

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();
        yield return Gui.WaitForServiceThenAssign<IGalaxyEntityCullingService>(service =>
        {
            this.galaxyEntityCullingService = service;
        });
        yield return Gui.WaitForServiceThenAssign<IGameEntityRepositoryService>(service =>
        {
            this.GameEntityRepositoryService = service;
        });
        yield return Gui.WaitForServiceThenAssign<IPlayerControllerRepositoryService>(service =>
        {
            this.PlayerControllerRepositoryService = service;
        });

        // Needs the player controller service assigned just above; a non-major empire leaves
        // LookingEmpire null and fails the assertion.
        this.LookingEmpire = this.PlayerControllerRepositoryService.ActivePlayerController.Empire as MajorEmpire;
        Gui.AssertNotNull(this.LookingEmpire);

        // Labels for entities already present are made here; later additions come through
        // EntityRepositoryService_GameEntityRepositoryChange.
        IGameEntityRepositoryService localGameEntityRepository = this.GameEntityRepositoryService;
        foreach (IGameEntity gameEntity in localGameEntityRepository.GameEntities)
        {
            CreateLabelIfNeeded(gameEntity);
        }
        yield return Gui.WaitForServiceThenAssign<ILayerService>(service =>
        {
            this.LayerService = service;
        });

        // Modifiers start at the layer current when the service is found; later changes arrive
        // through LayerService_LayerDescriptorChanged.
        for (int index = 0; index < metaModifiers.Length; ++index)
        {
            metaModifiers[index].AnimateToLayer((string)this.LayerService.LayerDescriptorCurrent);
        }
    }

	protected override void OnGameReleasing()
	{
		for (int i = 0, c = this.entityLabels.Count; i < c; i++)
		{
			// Labels are unbound but stay in the pool for reuse.
			this.entityLabels[i].Unbind();
		}

		PlayerControllerRepositoryService = null;
		LayerService = null;
		this.galaxyEntityCullingService = null;
		base.OnGameReleasing();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
		Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
        base.OnBeginHide(instant);
		// Clearing CulledIn first makes the next pass hide every label.
		MarkLabelsCulledOut();
		RefreshLabelsVisibilityAndPosition();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Order matters: culling sets CulledIn, which the visibility pass reads, and the content
		// pass only marks labels that ended up shown.
		RefreshLabelsCulling();
		RefreshLabelsVisibilityAndPosition();
		RefreshLabelsContent();
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		Vector3 localTransformPosition = this.cameraService.Camera.transform.position;
		// Unity's Vector3 equality treats positions within a tiny tolerance as equal, so a still
		// camera costs only this comparison.
		if (this.previousCameraPosition == localTransformPosition)
		{
			return;
		}

		this.previousCameraPosition = localTransformPosition;

		RefreshLabelsCulling();
		RefreshLabelsVisibilityAndPosition();
	}

    private void RefreshLabelsVisibilityAndPosition()
    {
        for (int i = 0, c = this.entityLabels.Count; i < c; i++)
        {
            VisibleEntityLabel label = this.entityLabels[i];
            // Labels outside the culled set are hidden whatever the empire sees; inside it, the
            // empire's sight decides, and only shown labels are repositioned.
            if (!label.CulledIn)
            {
                label.Hide();
                continue;
            }

            label.ShowOrHideIfVisibleByEmpire(this.LookingEmpire);
            if (label.Shown)
            {
                label.RefreshPositionAndSize(this.cameraService.Camera);
            }
        }
    }

    private void RefreshLabelsContent()
    {
        for (int i = 0, c = this.entityLabels.Count; i < c; i++)
        {
            VisibleEntityLabel label = this.entityLabels[i];
            if (!label.Shown)
            {
                continue;
            }

            label.Dirty = true;
        }
    }

    private void RefreshLabelsCulling()
    {
        List<IGalaxyEntityWithCulling> visibleGalaxyEntities = this.GetVisibleEntities();

        for (int i = 0, c = this.entityLabels.Count; i < c; i++)
        {
            VisibleEntityLabel label = this.entityLabels[i];
            label.CulledIn = false;

            // Each label is matched by reference against every visible entity, so the pass costs
            // labels times visible entities; a label with no match stays culled out.
            for (int j = 0, d = visibleGalaxyEntities.Count; j < d; j++)
            {
                Gui.AssertNotNull(visibleGalaxyEntities[j] as GalaxyEntity);
                GalaxyEntity galaxyEntity = visibleGalaxyEntities[j] as GalaxyEntity;
                if (object.ReferenceEquals(label.Entity, galaxyEntity.GameEntity))
                {
                    label.CulledIn = true;
                    break;
                }
            }
        }
    }

    private void MarkLabelsCulledOut()
    {
        for (int i = 0, c = this.entityLabels.Count; i < c; i++)
        {
            VisibleEntityLabel label = this.entityLabels[i];
            label.CulledIn = false;
        }
    }

    private VisibleEntityLabel InstantiateLabel()
    {
        VisibleEntityLabel result = this.LabelsContainer.InstantiateChild<VisibleEntityLabel>(this.LabelPrefab);
        this.entityLabels.Add(result);
        return result;
    }

    private void CreateLabelIfNeeded(IGameEntity gameEntity)
    {
        // An exact type test: an entity whose type only derives from EntityType is skipped as
        // well.
        if (gameEntity.GetType() != EntityType)
        {
            return;
        }

        IVisibleMovableGameEntityWithVision localEntity = gameEntity as IVisibleMovableGameEntityWithVision;
        if (localEntity == null)
        {
            return;
        }

        VisibleEntityLabel label = null;
        // The first free label is reused; a new one is instantiated only when every label in the
        // pool is bound.
        for (int i = 0, c = this.entityLabels.Count; i < c; i++)
        {
            if (this.entityLabels[i].Entity != null)
            {
                continue;
            }

            label = this.entityLabels[i];
            break;
        }

        if (label == null)
        {
            label = InstantiateLabel();
        }

        label.Bind(localEntity);
        label.ShowOrHideIfVisibleByEmpire(this.LookingEmpire);

        if (label.Visible)
        {
            // Positioned with Gui.GetCamera here, while the refresh passes use the camera
            // service's camera.
            label.RefreshPositionAndSize(Gui.GetCamera());
        }
    }

    private void DestroyEntityLabelIfNeeded(GameEntityGUID guid)
    {
        for (int i = 0, c = this.entityLabels.Count; i < c; i++)
        {
            VisibleEntityLabel label = this.entityLabels[i];
            // Only the first label bound to the guid is unbound, and it stays in the list as a
            // free slot.
            if (label.Entity == null || label.Entity.GUID != guid)
            {
                continue;
            }

            label.Unbind();
            break;
        }
    }

    private void OnApplyHighDefinition(float scale)
    {
        Dirty = true;
    }

    private void EntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        // Other repository actions are ignored; an added guid must resolve to an entity, which the
        // assertion checks.
        if (e.Action == GameEntityRepositoryChangeAction.Add)
        {
            IGameEntity entity;
            this.GameEntityRepositoryService.TryGetValue(e.GameEntityGuid, out entity);
            View.AssertNotNull(entity);
            CreateLabelIfNeeded(entity);
        }
        else if (e.Action == GameEntityRepositoryChangeAction.Remove)
        {
            DestroyEntityLabelIfNeeded(e.GameEntityGuid);
        }
    }

    private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
    {
        this.CurrentLayerDescriptor = e.TargetLayerDescriptor;

        for (int index = 0; index < metaModifiers.Length; ++index)
        {
            metaModifiers[index].AnimateToLayer((string)this.CurrentLayerDescriptor);
        }
    }

    /// <summary>
    /// Update the LookingEmpire, setting it to a null reference when the observing empire is not a MajorEmpire.
    /// </summary>
    /// <param name="sender">Sending object.</param>
    /// <param name="e">Observing empire change parameters.</param>
    private void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        this.LookingEmpire = e.ActivePlayerController.Empire as MajorEmpire;
        // Dirty is set only for a MajorEmpire; otherwise LookingEmpire becomes null and nothing
        // else happens here.
        if (LookingEmpire != null)
        {
            Dirty = true;
        }
    }

    #endregion Methods
}
