/*
 * Builds the visual side of a citadel in an encounter. Ignite is a coroutine that instantiates the
 * citadel's model through the mapping service. It then creates, ignites and registers one child
 * module entity per simulation module, choosing the weapon variant for weapon modules, and finally
 * builds the alteration controller. isIgnited is set only at the end, so UpdateEntity does nothing
 * until the modules and alteration controller are ready, and Release clears it again. Modules read
 * the citadel's position and its child objects.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

using UnityEngine;
using Exception = Cyrotor.Diagnostics.Exception;

#endregion

/// <summary>
/// Visual entity associated to an <see cref="Citadel"/> simulation object.
/// </summary>
public class GalaxyEncounterCitadel : GalaxyEncounterEntity, IEncounterEntityCitadel, IEncounterEntityGroup
{
    #region Constants

    /// <summary>
    /// The name of the prefab that must be instantiated in order to visualize this citadel.
    /// </summary>
    public static readonly StaticString GalaxyEncounterCitadelPrefabName = "Prefabs/Game/Encounter/GalaxyEncounterCitadel";

    #endregion

    #region Fields

    private bool isIgnited;

    /// <summary>
    /// Set by Ignite and cleared by Release; Name and EncounterEntity read through it.
    /// </summary>
    private EncounterCitadel encounterCitadel;

    private GalaxyEncounterGroup galaxyEncounterGroup;

    /// <summary>
    /// One slot per simulation module, in the same order. It is null before Ignite, after Release,
    /// or when the citadel has no Modules, so SubEntities can be null.
    /// </summary>
    private GalaxyEncounterCitadelModule[] modules;

    #endregion

    #region Events

    public event EventHandler SalvoLaunched;

    #endregion

    #region Properties

    public GalaxyEncounterGroup GalaxyEncounterGroup
    {
        get { return this.galaxyEncounterGroup; }
    }

    public EncounterCitadel EncounterCitadel
    {
        get { return this.encounterCitadel; }
    }

    public override EncounterEntity EncounterEntity
    {
        get { return this.encounterCitadel; }
    }

    public override StaticString Name
    {
        get { return this.encounterCitadel.Name; }
    }

    public override IEncounterEntity Parent
    {
        get { return this.galaxyEncounterGroup; }
    }

    public override IEnumerable<IEncounterEntity> SubEntities
    {
        get { return this.modules; }
    }

    public GameEntityGUID CitadelEncounterGUID
    {
        get { return this.EncounterEntityGUID; }
    }

    public bool IsActive
    {
        get { return this.Status == EncounterEntityStatus.Alive; }
    }

    /// <summary>
    /// Resolved through the parent group's leader, so it needs the group passed to Ignite.
    /// </summary>
    public Empire Empire
    {
        get { return this.galaxyEncounterGroup.EncounterGroup.Leader.Empire; }
    }

    #endregion

    #region Methods

    public IEnumerator Ignite(
        EncounterCitadel encounterCitadel,
        GalaxyEncounterGroup parentGroup,
        IGalaxyEncounterEntityRepository entityRepository)
    {
        // A null citadel or a missing mapping service throws before anything is created.
        if (encounterCitadel == null)
        {
            throw new ArgumentNullException("encounterCitadel");
        }

        this.EncounterEntityGUID = encounterCitadel.EncounterEntityGUID;

        this.encounterCitadel = encounterCitadel;
        this.galaxyEncounterGroup = parentGroup;

        IGalaxyEntityMappingService mappingService = Services.GetService<IGalaxyEntityMappingService>();
        if (mappingService == null)
        {
            throw new Exception("The IGalaxyEntityMappingService could not be found...");
        }

        // The context starts null and is filled by the citadel's mapping info, which, together
        // with its simulation object, selects the model.
        InterpreterContext context = null;
        this.EncounterCitadel.Citadel.AddMappingInfo(ref context);

        GameObject visualGameObject = mappingService.Instantiate(
            "EncounterCitadel",
            this.EncounterCitadel.Citadel.SimulationObject,
            context);

        // The model is parented before the modules are ignited, so a weapon module's search for
        // the turret among this citadel's children can find it.
        if (visualGameObject != null)
        {
            visualGameObject.transform.parent = this.transform;
            visualGameObject.transform.localPosition = Vector3.zero;
            visualGameObject.transform.localRotation = Quaternion.identity;
        }

        if (this.encounterCitadel.Modules != null)
        {
            this.modules = new GalaxyEncounterCitadelModule[this.encounterCitadel.Modules.Length];

            for (int indexModule = 0; indexModule < this.modules.Length; indexModule++)
            {
                EncounterCitadelModule encounterCitadelModule = this.encounterCitadel.Modules[indexModule];

                // The name combines group index, citadel GUID and module index, keeping module
                // objects of different citadels and groups apart.
                GameObject moduleGameObject = new GameObject("CitadelModule#" + parentGroup.EncounterGroup.Index + "#" + encounterCitadel.CitadelEncounterGUID + "#" + indexModule);

                GalaxyEncounterCitadelModule galaxyEncounterCitadelModule;
                // Weapon definitions get the weapon subclass, which casts the definition to
                // BasicWeaponModuleDefinition; every other module gets the plain class.
                if (encounterCitadelModule.ModuleDefinition is BasicWeaponModuleDefinition)
                {
                    galaxyEncounterCitadelModule = moduleGameObject.AddComponent<GalaxyEncounterCitadelModule_Weapon>();
                }
                else
                {
                    galaxyEncounterCitadelModule = moduleGameObject.AddComponent<GalaxyEncounterCitadelModule>();
                }

                if (galaxyEncounterCitadelModule != null)
                {
                    // Each module's Ignite is yielded before the module is registered, stored and
                    // parented. The repository is used directly here, so it must be given whenever
                    // there are modules.
                    yield return galaxyEncounterCitadelModule.Ignite(encounterCitadelModule, this, entityRepository);

                    entityRepository.Register(galaxyEncounterCitadelModule);

                    this.modules[indexModule] = galaxyEncounterCitadelModule;

                    moduleGameObject.transform.parent = this.transform;
                    moduleGameObject.transform.localPosition = Vector3.zero;
                    moduleGameObject.transform.localRotation = Quaternion.identity;
                }
            }
        }

        yield return this.BuildAlterationController();

        this.isIgnited = true;
    }

    /// <summary>
    /// The base release runs first, then every remaining module is released and the array is
    /// dropped. The Unity bool test also skips slots whose object was destroyed.
    /// </summary>
    public override void Release()
    {
        base.Release();

        this.encounterCitadel = null;

        if (this.modules != null)
        {
            for (int i = 0; i < this.modules.Length; i++)
            {
                if (this.modules[i])
                {
                    this.modules[i].Release();
                    this.modules[i] = null;
                }
            }

            this.modules = null;
        }

        this.isIgnited = false;
    }

    public override void UpdateEntity(double currentTime)
    {
        if (!this.isIgnited)
        {
            return;
        }

        base.UpdateEntity(currentTime);

        // Snaps the transform to the entity's computed pose on each update.
        if (this.myTransform != null)
        {
            this.myTransform.position = this.Position;
            this.myTransform.rotation = this.Rotation;
        }

        // We don't update the motor because we don't want this entity to be simulated by the frontend.
    }

    /// <summary>
    /// Raises SalvoLaunched with empty args; with no subscribers nothing happens.
    /// </summary>
    public void OnSalvoLaunched()
    {
        if (this.SalvoLaunched != null)
        {
            this.SalvoLaunched(this, new EventArgs());
        }
    }

    protected override void BuildAlterations()
    {
        base.BuildAlterations();
    }

    #endregion
}
