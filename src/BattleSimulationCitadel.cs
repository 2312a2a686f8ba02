/*
 * Simulates a citadel as a fixed high point whose modules each become their own simulation entity.
 * Ignite sets the placement, links the group that Parent reports, initializes, loads battle
 * actions, then creates one module entity per encounter module. It ignites, parents and registers
 * each module, and finishes with Refresh and PostInitialize. Once ignited is true, phase calls are
 * forwarded to every module; the citadel can also be targeted, and it always offers itself as the
 * target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;


public class BattleSimulationCitadel : BattleSimulationEntity, IEncounterEntityCitadel, IBattleSimulationTarget
{
    #region Fields

    private bool ignited;

    private BattleSimulationGroup group;

    /// <summary>
    /// AddTargeter and RemoveTargeter adjust this counter with no bounds, so only paired calls
    /// bring it back to its earlier value.
    /// </summary>
    private int targetersCount;

    #endregion

    #region Constructors

    public BattleSimulationCitadel ()
    {
    }

	#endregion

    #region Properties

    public GameEntityGUID CitadelEncounterGUID
    {
        get
        {
            return this.EncounterEntityGUID;
        }
    }

    /// <summary>
    /// Reports the group passed to Ignite; it is null before Ignite and after Dispose.
    /// </summary>
    public override IEncounterEntity Parent
    {
        get
        {
            return this.group;
        }
    }

    public EncounterCitadel EncounterCitadel { get; private set; }

    private BattleSimulationCitadelModule[] Modules { get; set; }

    public List<BattleSimulationShieldData> ShieldData { get; } = new List<BattleSimulationShieldData>();

    #endregion

    #region Methods

    public IEnumerator Ignite(BattleSimulation simulation, EncounterCitadel referenceCitadel, BattleSimulationGroup simulationGroup)
    {
        if (referenceCitadel == null)
        {
            throw new ArgumentNullException("referenceCitadel");
        }

        // Placed 10000 units up the Y axis and facing back toward the origin, which means facing
        // straight down.
        this.Position = new Vector3(0, 10000, 0);
        this.Rotation = Quaternion.LookRotation(-this.Position);

        this.EncounterCitadel = referenceCitadel;
        this.group = simulationGroup;
        // Runs before the modules are built; each module reads its Name, Position and Rotation
        // from this citadel.
        this.Initialize(simulation, referenceCitadel);
        
        this.BattleActions = new System.Collections.Generic.List<BattleActionDefinition>(); 
        var battleActions = referenceCitadel.Citadel.Definition.GetBattleActions();
        foreach(var battleAction in battleActions)
        {
            this.AddBattleAction(battleAction);
        }
        
        if (this.EncounterCitadel.Modules != null)
        {
            this.Modules = new BattleSimulationCitadelModule[this.EncounterCitadel.Modules.Length];
            for (int index = 0; index < this.EncounterCitadel.Modules.Length; index++)
            {
                var citadelModule = this.EncounterCitadel.Modules[index];
                // Weapon-module definitions get the weapon subclass; every other definition gets
                // the plain module type.
                if (citadelModule.ModuleDefinition is BasicWeaponModuleDefinition)
                {
                    this.Modules[index] = new BattleSimulationCitadelModule_Weapon();
                }
                else
                {
                    this.Modules[index] = new BattleSimulationCitadelModule();
                }

                yield return this.Modules[index].Ignite(simulation, citadelModule, this);
                this.AddChild(this.Modules[index]);
                simulation.Register(this.Modules[index]);
            }
        }
        else
        {
            // An empty array rather than null lets the phase loops run without null checks.
            this.Modules = new BattleSimulationCitadelModule[0];
        }

        this.Refresh(false);

        this.PostInitialize();

        this.ignited = true;
        yield break;
    }
	
	public void AddTargeter()
	{
		this.targetersCount++;
	}

	public void RemoveTargeter()
	{
		this.targetersCount--;
	}

	/// <summary>
	/// Ignores every argument and returns the citadel itself, so the shot times and preferredTarget
	/// have no effect.
	/// </summary>
	public IBattleSimulationEntity GetEntityToTargetAtTime(IBattleSimulationEntity attacker, double shootStartTime, double hitTime, IBattleSimulationEntity preferredTarget = null)
	{
		return this;
	}

    public override void PhaseStart(BattleSimulation simulation)
    {
        if (!this.ignited)
        {
            return;
        }

        for (int i = 0; i < this.Modules.Length; i++)
        {
            this.Modules[i].PhaseStart(simulation);
        }
    }

    public override void PhaseUpdate(BattleSimulation simulation)
    {
        if (!this.ignited)
        {
            return;
        }

        // Unlike the arena and the modules, this runs no destruction update, and nothing in this
        // class clears ignited after Ignite.
        for (int i = 0; i < this.Modules.Length; i++)
        {
            this.Modules[i].PhaseUpdate(simulation);
        }
    }

    public override void PhaseEnd(BattleSimulation simulation)
    {
        if (!this.ignited)
        {
            return;
        }

        for (int i = 0; i < this.Modules.Length; i++)
        {
            this.Modules[i].PhaseEnd(simulation);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        base.Dispose(disposing);
        if (disposing)
        {
            // Modules is still null here if Ignite never ran; otherwise each entry is disposed and
            // nulled before the array is dropped.
            if (Modules != null)
            {
                for (int index = 0; index < this.Modules.Length; index++)
                {
                    this.Modules[index].Dispose();
                    this.Modules[index] = null;
                }
                this.Modules = null;
            }

            this.group = null;
            this.disposed = true;
        }
    }

    #endregion
}
