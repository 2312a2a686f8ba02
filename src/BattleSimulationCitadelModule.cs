/*
 * Represents one module of a citadel as a simulation entity that borrows its placement from the
 * owning citadel. Ignite stores the encounter module and the citadel, initializes, loads the
 * module definition's battle actions and sets ignited. PhaseUpdate later clears ignited once the
 * module is fully destroyed.
 */
using System;
using System.Collections;
using Cyrotor;
using UnityEngine;


public class BattleSimulationCitadelModule : BattleSimulationEntity, IEncounterEntityCitadelModule
{
	#region Constructors
	
	public BattleSimulationCitadelModule ()
	{
	}
	
    #endregion

	#region Fields

    protected bool ignited;

    protected BattleSimulationCitadel citadel;

	protected EncounterCitadelModule encounterModule;

    #endregion

	#region Properties

	public virtual bool AutonomouslyUpdated
    {
        get
        {
            return false;
        }
    }

    public override EncounterEntityType Type
    {
        get
        {
            return EncounterEntityType.CitadelModule;
        }
    }

    public BasicModule Module
    {
        get
        {
            // Returns null until Ignite stores encounterModule.
            if(this.encounterModule != null)
            {
                return this.encounterModule.Module;
            }
            return null;
        }
    }

    public override StaticString Name
    {
        get
        {
            // Prefixed with the citadel's name, so Ignite must have set citadel before this is
            // read.
            return this.citadel.Name + "-" + base.Name;
        }
    }

    /// <summary>
    /// Position, Rotation and the timed lookup below all defer to the citadel, so a module never
    /// moves on its own.
    /// </summary>
    public override Vector3 Position
    {
        get
        {
            return this.citadel.Position;
        }
    }

    public override Quaternion Rotation
    {
        get
        {
            return this.citadel.Rotation;
        }
    }

    public override IEncounterEntity Parent
    {
        get
        {
            return this.citadel;
        }
    }

    public GameEntityGUID CitadelModuleEncounterGUID
    {
        get
        {
            return this.encounterModule.CitadelModuleEncounterGUID;
        }
    }

    public GameEntityGUID CitadelEncounterGUID
    {
        get
        {
            return this.citadel.CitadelEncounterGUID;
        }
    }

    #endregion
    
    #region Methods

    /// <summary>
    /// Contains no yield before its end, so the whole setup runs on the first MoveNext. Both
    /// arguments are required, and a null one throws ArgumentNullException.
    /// </summary>
    public virtual IEnumerator Ignite(BattleSimulation simulation, EncounterCitadelModule referenceModule, BattleSimulationCitadel parent)
	{
		if (referenceModule == null)
		{
			throw new ArgumentNullException ("referenceShipSection");
		}

        if (parent == null)
        {
            throw new ArgumentNullException("simulationSection");
        }

        this.encounterModule = referenceModule;
        this.citadel = parent;

        this.Initialize(simulation, referenceModule);
		
        this.BattleActions = new System.Collections.Generic.List<BattleActionDefinition>(); 
        var battleActions = referenceModule.Module.Definition.GetBattleActions();
        foreach(var battleAction in battleActions)
        {
            this.AddBattleAction(battleAction);
        }

		this.PostInitialize();

		this.ignited = true;
		yield break;
	}

    public override void PhaseStart(BattleSimulation simulation)
    {
        if (!this.ignited)
        {
            return;
        }
    }
	
	public override void PhaseUpdate(BattleSimulation simulation)
    {
        // Runs before the ignited check, so destruction keeps updating after ignited has been
        // cleared.
        if (this.Status == EncounterEntityStatus.Destroyed)
        {
            base.UpdateDestruction(simulation);
        }

        if (!this.ignited)
        {
            return;
        }
        
		// Once the module is fully destroyed, ignited goes false, and later PhaseUpdate calls only
		// run the destruction update.
		if (this.HasBeenFullyDestroyed)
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
        this.citadel.GetPositionAndRotationAtTime(time, out position, out rotation);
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
			// Only the citadel link is cleared; encounterModule stays set.
			this.citadel = null;
			this.disposed = true;
		}
	}

	#endregion
}
