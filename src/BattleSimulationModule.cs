/*
 * Represents one ship module in the battle simulation, attached to a ship section and forwarding
 * its position, rotation, name and encounter identifiers to that section and to the ship's
 * flotilla. Ignite stores the reference module and section and loads the battle actions from the
 * module definition; the phase methods stop work once destruction is complete. Through SetMaster a
 * module can follow a master module and copy its status changes.
 */
using System;
using System.Collections;

using UnityEngine;

using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Game;

public class BattleSimulationModule : BattleSimulationEntity, IEncounterEntityModule, IEncounterEntityShip, IEncounterEntityFlotilla, IEncounterEntityGroup
{
    #region Fields
    protected bool ignited = false;
    protected BattleSimulationShipSection section;
    protected EncounterModule encounterModule;
    #endregion

    #region Constructors
    public BattleSimulationModule()
    {
    }
    #endregion

    #region Properties
    /// <summary>
    /// Null until Ignite has stored the reference module.
    /// </summary>
    public Module Module
    {
        get
        {
            if (this.encounterModule != null)
            {
                return this.encounterModule.Module;
            }

            return null;
        }
    }

    public virtual bool AutonomouslyUpdated { get { return false; } }

    // Forwarded master module behavior
    public BattleSimulationModule Master { get; private set; }

    /// <summary>
    /// Joins the section name and the base name with a hyphen, e.g. section "Bow" and module
    /// "Laser" give "Bow-Laser"; it reads section, which is set only between Ignite and Dispose.
    /// </summary>
    public override Cyrotor.StaticString Name
    {
        get
        {
            return (Cyrotor.StaticString)((string)this.section.Name + "-" + (string)base.Name);
        }
    }

    // Implementation of IEncounterEntityModule, IEncounterEntityShip, IEncounterEntityFlotilla and IEncounterEntityGroup
    public GameEntityGUID FlotillaEncounterGUID
    {
        get
        {
            return this.section.FlotillaEncounterGUID;
        }
    }
    public GameEntityGUID ShipEncounterGUID
    {
        get
        {
            return this.section.ShipEncounterGUID;
        }
    }
    public GameEntityGUID ModuleEncounterGUID
    {
        get
        {
            return this.EncounterEntityGUID;
        }
    }

    /// <summary>
    /// Modules have no placement of their own; position and rotation come from the owning flotilla.
    /// </summary>
    public override Vector3 Position
    {
        get
        {
            return this.section.Ship.Flotilla.Position;
        }
    }
    public override Quaternion Rotation
    {
        get
        {
            return this.section.Ship.Flotilla.Rotation;
        }
    }

    public override IEncounterEntity Parent
    {
        get
        {
            return this.section;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Because this is an iterator, the argument checks throw only when the enumerator is first
    /// advanced; the body then runs to its end on that first step, since it yields no value.
    /// </summary>
    public virtual IEnumerator Ignite(BattleSimulation simulation, EncounterModule referenceModule, BattleSimulationShipSection simulationSection)
    {
        if (referenceModule == null)
        {
            throw new ArgumentNullException("referenceModule");
        }

        if (simulationSection == null)
        {
            throw new ArgumentNullException("simulationSection");
        }

        this.encounterModule = referenceModule;
        this.section = simulationSection;

        this.Initialize(simulation, referenceModule);

        #region Battle Actions
        this.BattleActions = new System.Collections.Generic.List<BattleActionDefinition>();
        foreach (BattleActionDefinition battleAction in referenceModule.Module.Definition.GetBattleActions())
        {
            AddBattleAction(battleAction);
        }
        #endregion

        this.PostInitialize();

        this.ignited = true;
        yield break;
    }

    /// <summary>
    /// Detaches from the previous master before attaching to the new one, so only one master drives
    /// this module's status; passing null just detaches.
    /// </summary>
    public void SetMaster(BattleSimulationModule master)
    {
        if (this.Master != null)
        {
            this.Master.StatusChanged -= this.Master_StatusChanged;
        }

        this.Master = master;

        if (this.Master != null)
        {
            this.Master.StatusChanged += this.Master_StatusChanged;
        }
    }

    public override void PhaseStart(BattleSimulation simulation)
    {
        if (this.ignited == false)
        {
            return;
        }
    }

    /// <summary>
    /// Destruction is advanced before the ignited check, so a destroyed module keeps advancing it
    /// after ignited has been cleared.
    /// </summary>
    public override void PhaseUpdate(BattleSimulation simulation)
    {
        if (this.Status == EncounterEntityStatus.Destroyed)
        {
            UpdateDestruction(simulation);
        }

        if (!this.ignited)
        {
            return;
        }

        if (this.HasBeenFullyDestroyed == true)
        {
            this.ignited = false;
        }
    }

    public override void PhaseEnd(BattleSimulation simulation)
    {
        if (!this.ignited)
        {
            return;
        }
    }

    public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
    {
        this.section.GetPositionAndRotationAtTime(time, out position, out rotation);
    }

    protected override void Dispose(bool disposing)
    {
        if (this.disposed == true)
        {
            return;
        }
        base.Dispose(disposing);

        if (disposing)
        {
            this.section = null;
            this.disposed = true;
        }
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// A destroyed master destroys this module through Destroy; any other new status is copied with
    /// the event raised, so this module's own listeners see the change too.
    /// </summary>
    private void Master_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
    {
        if (args.NewStatus == EncounterEntityStatus.Destroyed)
        {
            this.Destroy(args.InstructionsContainer);
        }
        else
        {
            this.SetStatus(args.NewStatus, args.InstructionsContainer, true);
        }
    }
    #endregion
}
