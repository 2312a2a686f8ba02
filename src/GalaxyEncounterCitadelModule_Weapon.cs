/*
 * Extends a citadel module for weapon modules. After the base Ignite, it finds the citadel's
 * turret and loads the projectile prefab that carries the weapon's visual definition. Its pose
 * copies the citadel's on each update, and the director does not track it.
 */
#region Using directives

using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

#endregion

/// <summary>
/// Visual entity associated to an <see cref="CitadelModuleInstance"/> (assigned to an <see cref="Citadel"/>) simulation object.
/// </summary>
public class GalaxyEncounterCitadelModule_Weapon : GalaxyEncounterCitadelModule
{
    #region Public Methods and Operators

    public GalaxyCitadelWeaponDefinition GalaxyCitadelWeaponDefinition
    {
        get;
        private set;
    }

    public override bool IsTrackedByDirector
    {
        get
        {
            return false;
        }
    }

    public GalaxyEncounterCitadelTurret Turret
    {
        get;
        private set;
    }

    public override IEnumerator Ignite(EncounterCitadelModule encounterModule, GalaxyEncounterCitadel citadel, IGalaxyEncounterEntityRepository entityRepository)
    {
        yield return base.Ignite(encounterModule, citadel, entityRepository);

        // The cast is expected to succeed because the citadel adds this component only for
        // BasicWeaponModuleDefinition modules.
        BasicWeaponModuleDefinition weaponModuleDefinition = this.encounterModule.ModuleDefinition as BasicWeaponModuleDefinition;
        SalvoDefinition salvoDefinition = weaponModuleDefinition.GetSalvoDefinition();

        Encounter.AssertNotNull(salvoDefinition);

        // Searches inactive children too; a missing turret is only logged, and Ignite carries on.
        this.Turret = citadel.GetComponentInChildren<GalaxyEncounterCitadelTurret>(true);
        if (this.Turret == null)
        {
            Encounter.LogError("Missing turret on citadel {0}", citadel.Name);
        }

        // The prefab name depends on the module's prerequisite context. If the prefab cannot be
        // loaded, the error is logged and GalaxyCitadelWeaponDefinition stays unset.
        string projectilePrefabName = salvoDefinition.GetProjectilePrefabName(this.encounterModule.PrerequisiteContext);
        GameObject galaxyWeaponDefinitionPrefab = Resources.Load(projectilePrefabName) as GameObject;
        if (galaxyWeaponDefinitionPrefab != null)
        {
            this.GalaxyCitadelWeaponDefinition = galaxyWeaponDefinitionPrefab.GetComponent<GalaxyCitadelWeaponDefinition>();
            Encounter.AssertNotNull(this.GalaxyCitadelWeaponDefinition);
        }
        else
        {
            Encounter.LogError("The prefab '{0}' couldn't be found.", projectilePrefabName);
            yield break;
        }
    }

    public override void Release()
    {
        base.Release();
    }

    public override void UpdatePositionAndRotation(double currentTime)
    {
        this.Position = this.galaxyEncounterCitadel.Position;
        this.Rotation = this.galaxyEncounterCitadel.Rotation;
    }

    #endregion

    #region Methods

    protected override void BuildAlterations()
    {
        base.BuildAlterations();

        // Added after the base alterations.
        this.AlterationController.AddAlteration(new Alteration_UpdateDescriptor());
    }

    #endregion
}
