/*
 * Sets up and tears down the visual battle arena for an encounter. Ignite is a coroutine that
 * swaps the scene's root camera for the arena cameras and spawns a background object, letting its
 * controller dress it from the orbit. It then waits for technique loading and creates the
 * effect-area entities. Release undoes those steps in the same order, restoring the root camera
 * and destroying what Ignite created. The background controller and the additional-entity list are
 * the state the two share, and GetCitadelSpawnSpot returns null until Ignite has found a
 * background controller.
 */
#region Using directives

using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

#endregion

public class GalaxyEncounterArena : GalaxyEncounterEntity
{
    #region Fields

    [SerializeField]
    private Transform cameraAnchor;

    [SerializeField]
    private Camera[] arenaCameras;

    [SerializeField]
    private GameObject arenaBackgroundPrefab;

    /// <summary>
    /// Filled by Ignite with the effect areas it creates; Release releases and destroys each one.
    /// </summary>
    private List<GalaxyEncounterEntity> additionalEntities = new List<GalaxyEncounterEntity>();

    private GameObject arenaBackgroundGameObject;

    private GalaxyEncounterArenaBackgroundController arenaBackgroundController;

    /// <summary>
    /// Set at the start of Ignite and cleared first in Release; EncounterEntity returns it, so that
    /// property is null outside that span.
    /// </summary>
    private EncounterArena encounterArena;

    private EncounterFreeCameraController cameraFPSController;

    private EncounterCameraOverviewController cameraOverviewController;

    #endregion

    #region Constructors

    public GalaxyEncounterArena()
    {
    }

    #endregion

    #region Properties

    public override EncounterEntity EncounterEntity
    {
        get { return this.encounterArena; }
    }

    /// <summary>
    /// Gets the anchor used by <see cref="EncounterCameraController"/> to initialize its base position and orientation.
    /// </summary>
    public Transform CameraAnchor
    {
        get { return this.cameraAnchor; }
    }

    public Camera[] ArenaCameras
    {
        get { return this.arenaCameras; }
    }

    public EncounterFreeCameraController CameraFPSController
    {
        get { return this.cameraFPSController; }
    }

    public EncounterCameraOverviewController CameraOverviewController
    {
        get { return this.cameraOverviewController; }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Returns null until Ignite has attached a background with a controller. The base controller
    /// also returns null, while the star-system controller returns its citadel anchor.
    /// </summary>
    public Transform GetCitadelSpawnSpot()
    {
        if (this.arenaBackgroundController == null)
        {
            return null;
        }
        return this.arenaBackgroundController.GetCitadelSpawnSpot();
    }

    public IEnumerator Ignite(EncounterArena encounterArena, IGalaxyEncounterEntityRepository repository, Encounter encounter)
    {
        this.encounterArena = encounterArena;

        // switch camera
        if (this.ArenaCameras != null && this.ArenaCameras.Length > 0)
        {
            ICameraService cameraService = Services.GetService<ICameraService>();
            if (cameraService != null)
            {
                Camera rootCamera = cameraService.Camera;

                rootCamera.enabled = false;

                for (int i = 0; i < this.ArenaCameras.Length; i++)
                {
                    this.ArenaCameras[i].enabled = true;
                }
            }
        }

        // Background
        IGalaxyEntityMappingService mappingService = Services.GetService<IGalaxyEntityMappingService>();
        // Without a mapping service or arena data, the editor-assigned prefab is the fallback. If
        // that is also unset, no background is created and the later steps that use it are
        // skipped.
        if (mappingService == null || this.encounterArena == null)
        {
            // we use the prefab given the editor
            if (this.arenaBackgroundPrefab != null)
            {
                this.arenaBackgroundGameObject = GameObject.Instantiate(this.arenaBackgroundPrefab) as GameObject;
            }
        }
        else
        {
            // This data is for mapping/prefab selection.
            InterpreterContext interpreterContext = null;

            // A missing orbit or prerequisite context leaves interpreterContext null for the
            // mapping call.
            if (this.encounterArena.Orbit != null &&
                this.encounterArena.Orbit.EncounterArenaSelectionPrerequisiteContext != null)
            {
                interpreterContext = this.encounterArena.Orbit.EncounterArenaSelectionPrerequisiteContext.InterpreterContext;
            }

            this.arenaBackgroundGameObject = mappingService.Instantiate(
                "EncounterArenaBackground",
                null,
                interpreterContext);
        }

        if (this.arenaBackgroundGameObject != null)
        {
            // Whichever branch created it, the background sits at the arena's local origin with
            // identity rotation and unit scale.
            this.arenaBackgroundGameObject.transform.parent = this.transform;
            this.arenaBackgroundGameObject.transform.localPosition = Vector3.zero;
            this.arenaBackgroundGameObject.transform.localRotation = Quaternion.identity;
            this.arenaBackgroundGameObject.transform.localScale = Vector3.one;

            this.arenaBackgroundController = this.arenaBackgroundGameObject.GetComponent<GalaxyEncounterArenaBackgroundController>();
            if (this.arenaBackgroundController != null)
            {
                // Orbit-specific dressing needs both a repository and arena data; otherwise the
                // background stays as the prefab was built.
                if (repository != null && this.encounterArena != null)
                {
                    this.arenaBackgroundController.InitBackgroundFromOrbit(this.encounterArena.Orbit, encounter);
                }
            }
        }

        // The search runs after the background is parented, so a loader inside the background is
        // found too. The coroutine then yields one frame at a time until the loader reports
        // Loaded.
        GalaxyViewTechniqueLoaderComponent techniqueLoader = this.GetComponentInChildren<GalaxyViewTechniqueLoaderComponent>();
        if (techniqueLoader != null)
        {
            while (!techniqueLoader.Loaded)
            {
                yield return null;
            }
        }

        // Creates additional entities in the arena (EncounterEffectArea)
        if (encounterArena != null)
        {
            // Only EncounterEffectArea entries get a visual; other additional entities are
            // skipped.
            for (int i = 0; i < encounterArena.AdditionalEntities.Count; i++)
            {
                EncounterEffectArea additionalEffectArea = encounterArena.AdditionalEntities[i] as EncounterEffectArea;
                if (additionalEffectArea != null)
                {
                    GameObject effectAreaGameObject = new GameObject("EffectArea#" + additionalEffectArea.EncounterEntityGUID);

                    GalaxyEncounterEffectArea galaxyEffectArea = effectAreaGameObject.AddComponent<GalaxyEncounterEffectArea>();
                    if (galaxyEffectArea != null)
                    {
                        galaxyEffectArea.transform.parent = this.myTransform;
                        galaxyEffectArea.transform.position = additionalEffectArea.Position;

                        // The area's own Ignite is yielded before the area is registered and
                        // tracked.
                        yield return galaxyEffectArea.Ignite(additionalEffectArea);

                        if (repository != null)
                        {
                            repository.Register(galaxyEffectArea);
                        }

                        this.additionalEntities.Add(galaxyEffectArea);
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Undoes Ignite in the same order. The arena cameras are turned off before the root camera is
    /// re-enabled, and the background controller releases its anchors before the background object
    /// is destroyed. Each effect area is then released before its object is destroyed.
    /// </summary>
    public override void Release()
    {
        this.encounterArena = null;

        if (this.ArenaCameras != null && this.ArenaCameras.Length > 0)
        {
            ICameraService cameraService = Services.GetService<ICameraService>();
            if (cameraService != null)
            {
                Camera rootCamera = cameraService.Camera;

                for (int i = 0; i < this.ArenaCameras.Length; i++)
                {
                    this.ArenaCameras[i].enabled = false;
                }

                rootCamera.enabled = true;
            }
        }

        if (this.arenaBackgroundController != null)
        {
            this.arenaBackgroundController.Release();
            this.arenaBackgroundController = null;
        }
        GameObject.DestroyImmediate(this.arenaBackgroundGameObject);
        this.arenaBackgroundGameObject = null;

        for (int i = 0; i < this.additionalEntities.Count; i++)
        {
            this.additionalEntities[i].Release();
            GameObject.DestroyImmediate(this.additionalEntities[i].gameObject);
        }
    }

    /// <summary>
    /// The camera controllers are looked up only here, so controllers added to children later are
    /// not picked up; either stays null if absent.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        this.cameraFPSController = GetComponentInChildren<EncounterFreeCameraController>();

        this.cameraOverviewController = GetComponentInChildren<EncounterCameraOverviewController>();
    }

    #endregion
}
