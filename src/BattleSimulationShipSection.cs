/*
 * Ignite initialises the section from its reference section, then builds one module per reference
 * module, choosing the module class from its definition. Each module's Ignite is yielded, then the
 * module is attached and registered; after all modules the section refreshes and marks itself
 * ignited. Phase calls reach the modules only once ignition is done. GUIDs, position and rotation
 * come from the owning ship.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A section of a ship in the battle simulation: it builds one simulation module per encounter module and forwards the phase calls to them.
/// </summary>
public class BattleSimulationShipSection : BattleSimulationEntity, IEncounterEntityShip, IEncounterEntityFlotilla, IEncounterEntityGroup
{
	/// <summary>
	/// Stays false until Ignite has run to its end; phase calls made before then do nothing.
	/// </summary>
	private bool ignited;

	public BattleSimulationShipSection()
	{
		this.Modules = new BattleSimulationModule[0];
	}

	public BattleSimulationShip Ship { get; private set; }

	public BattleSimulationModule[] Modules { get; private set; }

	public GameEntityGUID ShipEncounterGUID
	{
		get
		{
			// Needs Ship to be set: Ignite sets it and Dispose clears it.
			return this.Ship.EncounterEntityGUID;
		}
	}

	public GameEntityGUID FlotillaEncounterGUID
	{
		get
		{
			return this.Ship.FlotillaEncounterGUID;
		}
	}

	public override IEncounterEntity Parent
	{
		get
		{
			return this.Ship;
		}
	}

	public IEnumerator Ignite(BattleSimulation simulation, EncounterShipSection referenceSection, BattleSimulationShip simulationShip)
	{
		if (referenceSection == null)
		{
			throw new ArgumentNullException("referenceSection");
		}
		// Ship is set before the modules are built, since modules reach the ship through their
		// section.
		this.Ship = simulationShip;
		this.Initialize(simulation, referenceSection);
		// A section whose reference has no module array gets no modules.
		EncounterModule[] referenceModules = referenceSection.Modules ?? new EncounterModule[0];
		this.Modules = new BattleSimulationModule[referenceModules.Length];
		for (int index = 0; index < referenceModules.Length; index++)
		{
			// The checks run in order: a squadron definition gets the squadron class even if its
			// category is Weapon. Other Weapon-category modules get the class that deals damage on
			// battle updates, and everything else gets the plain module.
			this.Modules[index] = (referenceModules[index].ModuleDefinition is SquadronModuleDefinition) ? new BattleSimulationModule_Squadron() : (referenceModules[index].ModuleDefinition.ModuleCategory == ModuleCategory.Weapon) ? new BattleSimulationModule_Weapon() : new BattleSimulationModule();
			yield return this.Modules[index].Ignite(simulation, referenceModules[index], this);
			this.AddChild(this.Modules[index]);
			simulation.Register(this.Modules[index]);
		}
		this.Refresh(false);
		this.PostInitialize();
		this.ignited = true;
	}

	public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
	{
		// Sections have no placement of their own; they follow the ship, which in turn follows the
		// flotilla.
		this.Ship.GetPositionAndRotationAtTime(time, out position, out rotation);
	}

	public override void PhaseStart(BattleSimulation simulation)
	{
		for (int i = 0; this.ignited && i < this.Modules.Length; i++)
		{
			this.Modules[i].PhaseStart(simulation);
		}
	}

	public override void PhaseUpdate(BattleSimulation simulation)
	{
		for (int i = 0; this.ignited && i < this.Modules.Length; i++)
		{
			this.Modules[i].PhaseUpdate(simulation);
		}
	}

	public override void PhaseEnd(BattleSimulation simulation)
	{
		for (int i = 0; this.ignited && i < this.Modules.Length; i++)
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
			for (int index = 0; index < this.Modules.Length; index++)
			{
				// Each module is disposed before the array is emptied.
				this.Modules[index].Dispose();
			}
			this.Modules = new BattleSimulationModule[0];
			this.Ship = null;
			this.disposed = true;
		}
	}
}
