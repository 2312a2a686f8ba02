/*
 * Represents one citadel module as an encounter entity with no motion of its own. Ignite stores
 * the simulation module and the owning citadel and builds the alteration controller. Position
 * queries are forwarded to the citadel, and Release drops both references. Subclasses call this
 * Ignite first to get encounterModule set.
 */
#region Using directives

using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion


/// <summary>
/// Visual entity associated to an <see cref="CitadelModuleInstance"/> (assigned to an <see cref="Citadel"/>) simulation object.
/// </summary>
public class GalaxyEncounterCitadelModule : GalaxyEncounterEntity, IEncounterEntityCitadelModule, IEncounterEntityCitadel, IEncounterEntityGroup
{
    #region Constants

    public static readonly StaticString GalaxyEnconterCitadelModulePrefabName = "Prefabs/Game/Encounter/GalaxyEncounterCitadelModule";
    #endregion

    #region Fields

    /// <summary>
    /// Set at the end of Ignite and cleared by Release.
    /// </summary>
    protected bool isIgnited = false;

    protected EncounterCitadelModule encounterModule;

    protected GalaxyEncounterCitadel galaxyEncounterCitadel;

    #endregion

    #region Properties

    public EncounterCitadelModule EncounterModule
    {
        get { return this.encounterModule; }
    }

    public override EncounterEntity EncounterEntity
    {
        get { return this.encounterModule; }
    }

    /// <summary>
    /// Both GUID properties fall back to GameEntityGUID.Zero before Ignite and after Release, when
    /// no module is held.
    /// </summary>
    public GameEntityGUID CitadelEncounterGUID
    {
        get
        {
            if (this.encounterModule != null)
            {
                return this.encounterModule.CitadelEncounterGUID;
            }
            return GameEntityGUID.Zero;
        }
    }

    public GameEntityGUID CitadelModuleEncounterGUID
    {
        get
        {
            if (this.encounterModule != null)
            {
                return this.encounterModule.CitadelModuleEncounterGUID;
            }
            return GameEntityGUID.Zero;
        }
    }

    public override IEncounterEntity Parent
    {
        get { return this.galaxyEncounterCitadel; }
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Throws on a null module; the citadel is stored without a check.
    /// </summary>
    public virtual IEnumerator Ignite(EncounterCitadelModule encounterModule, GalaxyEncounterCitadel citadel, IGalaxyEncounterEntityRepository entityRepository)
    {
        if (encounterModule == null)
        {
            throw new ArgumentNullException("encounterModule");
        }

        this.EncounterEntityGUID = encounterModule.EncounterEntityGUID;

        this.encounterModule = encounterModule;
        this.galaxyEncounterCitadel = citadel;

        // build the altertationcontroller to control motions to this entity
        yield return this.BuildAlterationController();

        this.isIgnited = true;
    }

    /// <summary>
    /// Returns the citadel's pose, so the module moves with it. This only works while a citadel is
    /// held, between Ignite and Release.
    /// </summary>
    public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0)
    {
        this.galaxyEncounterCitadel.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlterations, actionId);
    }

    public override void Release()
    {
        base.Release();

        this.encounterModule = null;
        this.galaxyEncounterCitadel = null;

        this.isIgnited = false;
    }

    #endregion
}
