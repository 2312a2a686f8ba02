/*
 * Ignite is a coroutine that initialises the ship from its reference ship. For each reference
 * section it creates a simulation section, yields that section's Ignite, then attaches and
 * registers it; only after all sections does it refresh and mark itself ignited. ReceiveDamage
 * lowers Health, records the change, and passes destruction on to the flotilla once no ship in it
 * is still alive. Position and rotation always come from the flotilla.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A ship in the battle simulation: it builds one simulation section per encounter section and forwards the phase calls to them; it stands at its flotilla's place.
/// </summary>
public class BattleSimulationShip : BattleSimulationEntity, IEncounterEntityShip, IEncounterEntityFlotilla, IEncounterEntityGroup
{
	/// <summary>
	/// Stays false until Ignite has run to its end; phase calls made before then do nothing.
	/// </summary>
	private bool ignited;

	public BattleSimulationShip()
	{
		this.Sections = new BattleSimulationShipSection[0];
	}

	public BattleSimulationFlotilla Flotilla { get; private set; }

	public BattleSimulationShipSection[] Sections { get; private set; }

	public EncounterShip EncounterShip { get; private set; }

	/// <summary>
	/// When the ship is in the battle (set when its flotilla spawns it).
	/// </summary>
	public double SpawnTime { get; set; }

	public GameEntityGUID ShipEncounterGUID
	{
		get
		{
			return this.EncounterEntityGUID;
		}
	}

	public GameEntityGUID FlotillaEncounterGUID
	{
		get
		{
			// Needs Flotilla to be set: Ignite sets it and Dispose clears it.
			return this.Flotilla.EncounterEntityGUID;
		}
	}

	public override IEncounterEntity Parent
	{
		get
		{
			return this.Flotilla;
		}
	}

	public IEnumerator Ignite(BattleSimulation simulation, EncounterShip referenceShip, BattleSimulationFlotilla simulationFlotilla)
	{
		if (referenceShip == null)
		{
			throw new ArgumentNullException("referenceShip");
		}
		this.EncounterShip = referenceShip;
		this.Flotilla = simulationFlotilla;
		this.Initialize(simulation, referenceShip);
		// A ship whose reference has no section array gets no sections.
		EncounterShipSection[] referenceSections = referenceShip.Sections ?? new EncounterShipSection[0];
		this.Sections = new BattleSimulationShipSection[referenceSections.Length];
		for (int index = 0; index < referenceSections.Length; index++)
		{
			this.Sections[index] = new BattleSimulationShipSection();
			// The section's own Ignite is yielded, so it runs through whatever drives this
			// coroutine before the section is attached and registered.
			yield return this.Sections[index].Ignite(simulation, referenceSections[index], this);
			this.AddChild(this.Sections[index]);
			simulation.Register(this.Sections[index]);
		}
		this.Refresh(false);
		this.PostInitialize();
		this.ignited = true;
	}

	/// <summary>
	/// A hit takes its damage from the ship's health; the ship is destroyed when none is left, and its flotilla with its last ship.
	/// </summary>
	public void ReceiveDamage(float damage, IEncounterReportInstructionsContainer instructionsContainer)
	{
		// Health is read as the current property value and written back as the base value.
		// Example: at Health 100, a 30-damage hit stores 70 and records 70 with a change of -30.
		float health = this.GetPropertyValue(SimulationProperties.Ship.Health) - damage;
		this.SetPropertyBaseValue(SimulationProperties.Ship.Health, health);
		this.Refresh(true);
		// Unlike the other recording methods, this one needs a non-null container.
		instructionsContainer.AddInstruction(new EncounterReportInstruction_UpdateProperty(instructionsContainer.LastInstructionStartTime, this.EncounterEntityGUID, SimulationProperties.Ship.Health, health, -damage));
		// A hit that leaves exactly 0 also destroys the ship. Later hits call SetStatus again,
		// which does nothing.
		if (health <= 0f)
		{
			this.SetStatus(EncounterEntityStatus.Destroyed, instructionsContainer, true);
			// This runs after the ship's own status has changed, so the hit that downs the last
			// living ship also marks the flotilla Destroyed.
			if (Array.TrueForAll(this.Flotilla.Ships, other => other.Status != EncounterEntityStatus.Alive))
			{
				this.Flotilla.SetStatus(EncounterEntityStatus.Destroyed, instructionsContainer, true);
			}
		}
	}

	public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
	{
		this.Flotilla.GetPositionAndRotationAtTime(time, out position, out rotation);
	}

	public override void PhaseStart(BattleSimulation simulation)
	{
		for (int i = 0; this.ignited && i < this.Sections.Length; i++)
		{
			this.Sections[i].PhaseStart(simulation);
		}
	}

	public override void PhaseUpdate(BattleSimulation simulation)
	{
		for (int i = 0; this.ignited && i < this.Sections.Length; i++)
		{
			this.Sections[i].PhaseUpdate(simulation);
		}
	}

	public override void PhaseEnd(BattleSimulation simulation)
	{
		for (int i = 0; this.ignited && i < this.Sections.Length; i++)
		{
			this.Sections[i].PhaseEnd(simulation);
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
			// Each section is disposed before the array is emptied.
			for (int index = 0; index < this.Sections.Length; index++)
			{
				this.Sections[index].Dispose();
			}
			this.Sections = new BattleSimulationShipSection[0];
			this.Flotilla = null;
			this.disposed = true;
		}
	}
}
