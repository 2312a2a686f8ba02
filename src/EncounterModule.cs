/*
 * Wraps a ship module in battle. It copies the ship, flotilla and group encounter GUIDs from its
 * parent section and builds its simulation object under the name of the module's simulation
 * object.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// One module of a ship section in battle.
/// </summary>
public class EncounterModule : EncounterEntity_Module
{
	public EncounterModule(GameEntityGUID encounterEntityGUID, Module module, EncounterShipSection parent)
		: base(encounterEntityGUID, parent)
	{
		this.Module = module;
		this.ModuleEncounterGUID = encounterEntityGUID;
		this.ShipEncounterGUID = parent.ShipEncounterGUID;
		this.FlotillaEncounterGUID = parent.FlotillaEncounterGUID;
		this.GroupEncounterGUID = parent.GroupEncounterGUID;
		this.BuildSimulationObject(module.SimulationObject.Name);
	}

	public Module Module { get; private set; }

	public ModuleDefinition ModuleDefinition
	{
		get
		{
			return (this.Module != null) ? this.Module.Definition as ModuleDefinition : null;
		}
	}

	public override EncounterEntityType Type
	{
		get
		{
			return EncounterEntityType.Module;
		}
	}

	protected override void Dispose(bool disposing)
	{
		// A repeated Dispose returns early, so the base is disposed only once.
		if (this.disposed)
		{
			return;
		}

		base.Dispose(disposing);
		if (disposing)
		{
			this.Module = null;
		}
	}

	protected override SimulationObject GetSimulationObjectToBuildUpon()
	{
		// Falls back to the module's own simulation object when the base provides none.
		return base.GetSimulationObjectToBuildUpon() ?? this.Module.SimulationObject;
	}
}
