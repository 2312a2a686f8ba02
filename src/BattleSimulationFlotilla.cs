using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A flotilla in the battle simulation: it builds one simulation ship per encounter ship active in the battle,
/// spawns them one after another and forwards the phase calls to them.
/// </summary>
public class BattleSimulationFlotilla : BattleSimulationEntity, IEncounterEntityFlotilla, IEncounterEntityGroup, IBattleSimulationTarget
{
	private int targetersCount;

	private bool ignited;

	private BattleSimulationGroup group;

	public BattleSimulationFlotilla()
	{
		this.Ships = new BattleSimulationShip[0];
	}

	public BattleSimulationShip[] Ships { get; private set; }

	public List<BattleSimulationShieldData> ShieldData { get; } = new List<BattleSimulationShieldData>();

	public void AddTargeter()
	{
		this.targetersCount++;
	}

	public void RemoveTargeter()
	{
		this.targetersCount--;
	}

	/// <summary>
	/// A shot at the flotilla hits the preferred ship while it stands, else its first standing ship.
	/// </summary>
	public IBattleSimulationEntity GetEntityToTargetAtTime(IBattleSimulationEntity attacker, double shootStartTime, double hitTime, IBattleSimulationEntity preferredTarget = null)
	{
		BattleSimulationShip preferred = preferredTarget as BattleSimulationShip;
		if (preferred != null && preferred.Flotilla == this && preferred.Status == EncounterEntityStatus.Alive)
		{
			return preferred;
		}

		return Array.Find(this.Ships, ship => ship.Status == EncounterEntityStatus.Alive) ?? (IBattleSimulationEntity)this;
	}

	public EncounterFlotilla EncounterFlotilla { get; private set; }

	/// <summary>
	/// The phase in which the flotilla comes into the battle (from its spawn parameters; 0 without).
	/// </summary>
	public int SpawnPhaseIndex { get; private set; }

	/// <summary>
	/// The flotilla's rank among those of its group, in the order they come in.
	/// </summary>
	public int OrderOfAppearance { get; private set; }

	/// <summary>
	/// The play status the flotilla fights under in the current phase, and that phase (-1 when none).
	/// </summary>
	public EncounterPlayStatusTags PlayStatus { get; private set; }

	public int PlayStatusPhaseIndex { get; private set; }

	public GameEntityGUID FlotillaEncounterGUID
	{
		get
		{
			return this.EncounterEntityGUID;
		}
	}

	public override IEncounterEntity Parent
	{
		get
		{
			return this.group;
		}
	}

	public IEnumerator Ignite(BattleSimulation simulation, EncounterFlotilla referenceFlotilla, BattleSimulationGroup simulationGroup)
	{
		if (referenceFlotilla == null)
		{
			throw new ArgumentNullException("referenceFlotilla");
		}
		this.EncounterFlotilla = referenceFlotilla;
		this.group = simulationGroup;
		this.Initialize(simulation, referenceFlotilla);
		this.SpawnPhaseIndex = (referenceFlotilla.SpawnParametersDefinition != null) ? referenceFlotilla.SpawnParametersDefinition.PhaseIndex : 0;
		this.OrderOfAppearance = referenceFlotilla.Index;
		this.PlayStatusPhaseIndex = -1;
		EncounterShip[] referenceShips = referenceFlotilla.Ships ?? new EncounterShip[0];
		int shipsCount = 0;
		for (int index = 0; index < referenceShips.Length; index++)
		{
			if (referenceShips[index].ActiveInEncounter)
			{
				shipsCount++;
			}
		}
		this.Ships = new BattleSimulationShip[shipsCount];
		int shipIndex = 0;
		for (int index = 0; index < referenceShips.Length; index++)
		{
			if (!referenceShips[index].ActiveInEncounter)
			{
				continue;
			}
			this.Ships[shipIndex] = new BattleSimulationShip();
			yield return this.Ships[shipIndex].Ignite(simulation, referenceShips[index], this);
			this.AddChild(this.Ships[shipIndex]);
			simulation.Register(this.Ships[shipIndex]);
			shipIndex++;
		}
		this.Refresh(false);
		this.PostInitialize();
		this.ignited = true;
	}

	/// <summary>
	/// The time from the first ship's start to the last ship's arrival.
	/// </summary>
	public double GetSpawningDuration(BattleSimulation.ShipSpawnParameters shipSpawnParameters)
	{
		if (this.Ships.Length == 0)
		{
			return 0d;
		}
		return (this.Ships.Length - 1) * shipSpawnParameters.DelayBetweenShips + shipSpawnParameters.ShipArrivalDuration;
	}

	/// <summary>
	/// Ships come in one after another from the delay on; defenders are there at once. No ship comes after the spawn end time.
	/// </summary>
	public void SpawnShips(BattleSimulation simulation, double delay, BattleSimulation.ShipSpawnParameters shipSpawnParameters, double spawnEndTime, bool defendingFleet)
	{
		for (int index = 0; index < this.Ships.Length; index++)
		{
			double spawnTime = simulation.CurrentTime;
			if (!defendingFleet)
			{
				spawnTime += delay + index * shipSpawnParameters.DelayBetweenShips + shipSpawnParameters.ShipArrivalDuration;
				if (spawnEndTime > 0d)
				{
					spawnTime = Math.Min(spawnTime, spawnEndTime);
				}
			}
			this.Ships[index].SpawnTime = spawnTime;
		}
	}

	public void ActivatePlayStatusModifierForPhase(BattleSimulation simulation, int phaseIndex, EncounterPlayStatusTags playStatus)
	{
		this.PlayStatus = playStatus;
		this.PlayStatusPhaseIndex = phaseIndex;
	}

	public void DeactivatePlayStatusModifierAfterPhase(BattleSimulation simulation, int phaseIndex)
	{
		if (this.PlayStatusPhaseIndex == phaseIndex)
		{
			this.PlayStatus = default(EncounterPlayStatusTags);
			this.PlayStatusPhaseIndex = -1;
		}
	}

	public override void PhaseStart(BattleSimulation simulation)
	{
		for (int i = 0; this.ignited && i < this.Ships.Length; i++)
		{
			this.Ships[i].PhaseStart(simulation);
		}
	}

	public override void PhaseUpdate(BattleSimulation simulation)
	{
		for (int i = 0; this.ignited && i < this.Ships.Length; i++)
		{
			this.Ships[i].PhaseUpdate(simulation);
		}
	}

	public override void PhaseEnd(BattleSimulation simulation)
	{
		for (int i = 0; this.ignited && i < this.Ships.Length; i++)
		{
			this.Ships[i].PhaseEnd(simulation);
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
			for (int index = 0; index < this.Ships.Length; index++)
			{
				this.Ships[index].Dispose();
			}
			this.Ships = new BattleSimulationShip[0];
			this.group = null;
			this.disposed = true;
		}
	}
}
