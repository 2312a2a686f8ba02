using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// The server's run of a battle: its clock moving by fixed steps through the phases, the entities
/// taking part, a seeded random source so a battle plays the same again, and the report of the
/// current phase where everything that happens is written.
/// </summary>
public class BattleSimulation : IEncounterReportInstructionsContainer
{
	private Dictionary<IBattleSimulationEntity, List<BattleActionDefinition>> battleActionsByEntity = new Dictionary<IBattleSimulationEntity, List<BattleActionDefinition>>();

	private List<BattleSimulationEntity> destroyedSalvos = new List<BattleSimulationEntity>();

	private Dictionary<ulong, BattleSimulationEntity> entitiesByGUID = new Dictionary<ulong, BattleSimulationEntity>();

	private uint nextActionId = 1;

	private ulong nextEncounterEntityGUID;

	private System.Random random;

	private List<BattleSimulationEvent> raisedEvents = new List<BattleSimulationEvent>();

	private List<IBattleSimulationTarget> targets = new List<IBattleSimulationTarget>();

	public BattleSimulation(int randomSeed, int groupCount, double deltaTime, ulong firstEncounterEntityGUID, List<EncounterObstacleDefinition> obstacles)
	{
		this.random = new System.Random(randomSeed);
		this.Groups = new BattleSimulationGroup[groupCount];
		this.DeltaTime = (deltaTime > 0.0) ? deltaTime : 0.1;
		this.nextEncounterEntityGUID = firstEncounterEntityGUID;
		this.Obstacles = obstacles ?? new List<EncounterObstacleDefinition>();
		this.Targets = this.targets.AsReadOnly();
		this.CurrentPhaseIndex = -1;
		this.CurrentPhaseReport = new EncounterPhaseReport();
	}

	public EncounterPhaseDefinition CurrentPhaseDefinition { get; private set; }

	public int CurrentPhaseIndex { get; private set; }

	public EncounterPhaseReport CurrentPhaseReport { get; private set; }

	public double CurrentTime { get; private set; }

	public double DeltaTime { get; private set; }

	public BattleSimulationGroup[] Groups { get; private set; }

	public bool IsBattlePhase
	{
		get
		{
			return this.CurrentPhaseDefinition != null && this.CurrentPhaseDefinition.IsBattlePhase;
		}
	}

	public double LastInstructionStartTime
	{
		get
		{
			return this.CurrentTime;
		}
	}

	public List<EncounterObstacleDefinition> Obstacles { get; private set; }

	public ReadOnlyCollection<BattleSimulationEvent> RaisedEvents
	{
		get
		{
			return this.raisedEvents.AsReadOnly();
		}
	}

	public ReadOnlyCollection<IBattleSimulationTarget> Targets { get; private set; }

	public void AddDestroyedSalvo(BattleSimulationEntity salvo)
	{
		if (salvo != null && !this.destroyedSalvos.Contains(salvo))
		{
			this.destroyedSalvos.Add(salvo);
		}
	}

	public void AddInstruction(EncounterReportInstruction instruction)
	{
		this.CurrentPhaseReport.AddInstruction(instruction);
	}

	/// <summary>
	/// Opens a phase: a new report, and every group given its play status's modifiers for the phase and told it starts.
	/// </summary>
	public void BeginPhase(int phaseIndex, EncounterPhaseDefinition phaseDefinition, bool isLastPhase)
	{
		this.CurrentPhaseIndex = phaseIndex;
		this.CurrentPhaseDefinition = phaseDefinition;
		this.CurrentPhaseReport = new EncounterPhaseReport(phaseIndex, isLastPhase);
		this.RaiseBattleSimulationEvent(EncounterEventType.PhaseStart, null, null);
		for (int i = 0; i < this.Groups.Length; i++)
		{
			if (this.Groups[i] != null)
			{
				this.Groups[i].ActivatePlayStatusModifierForPhase(this, phaseIndex);
				this.Groups[i].PhaseStart(this);
			}
		}
	}

	/// <summary>
	/// Steps need whole steps: a duration is rounded up to a multiple of the step, one step at least.
	/// </summary>
	public float ClampDurationAccordingToDeltaTime(float duration)
	{
		double steps = Math.Max(1.0, Math.Ceiling(duration / this.DeltaTime - 1E-06));
		return (float)(steps * this.DeltaTime);
	}

	/// <summary>
	/// Closes the phase, ending the play status modifiers that end with it, and hands over its report.
	/// </summary>
	public EncounterPhaseReport EndPhase()
	{
		for (int i = 0; i < this.Groups.Length; i++)
		{
			if (this.Groups[i] != null)
			{
				this.Groups[i].PhaseEnd(this);
				this.Groups[i].DeactivatePlayStatusModifierAfterPhase(this, this.CurrentPhaseIndex);
			}
		}

		return this.CurrentPhaseReport;
	}

	/// <summary>
	/// Ends the battle in the current report: each attacking or defending group gets the status that the change in
	/// its share of the groups' power gives (its surviving ships against those it began with), as a battle resolved
	/// without being played does, and a group that gains the battle won.
	/// </summary>
	public void ReportBattleEnd(Encounter encounter)
	{
		float[] before = new float[this.Groups.Length];
		float[] after = new float[this.Groups.Length];
		float totalBefore = 0f;
		float totalAfter = 0f;
		for (int i = 0; i < this.Groups.Length; i++)
		{
			if (this.Groups[i] == null || (encounter.Groups[i].Role != EncounterGroupRole.Attacker && encounter.Groups[i].Role != EncounterGroupRole.Defender))
			{
				continue;
			}

			foreach (Ship ship in encounter.Groups[i].GetInitialSetupShips())
			{
				before[i] += ship.GetPropertyValue(SimulationProperties.Ship.RelativeMilitaryPower);
			}

			foreach (BattleSimulationShip ship in this.Groups[i].GetActiveShips())
			{
				after[i] += (ship.Status == EncounterEntityStatus.Alive) ? ship.GetPropertyValue(SimulationProperties.Ship.RelativeMilitaryPower) : 0f;
			}

			totalBefore += before[i];
			totalAfter += after[i];
		}

		for (int i = 0; i < this.Groups.Length; i++)
		{
			if (this.Groups[i] == null || (encounter.Groups[i].Role != EncounterGroupRole.Attacker && encounter.Groups[i].Role != EncounterGroupRole.Defender))
			{
				continue;
			}

			float share = (totalAfter > 0f) ? after[i] / totalAfter : 0f;
			float change = share - ((totalBefore > 0f) ? before[i] / totalBefore : 0f);
			StaticString status;
			if (encounter.Groups[i].Leader.EncounterMode == EncounterMode.Retreat)
			{
				status = OrderApplySimplifiedEncounter.EndBattleStatusRetreatDescriptorName;
			}
			else if (share <= 0f)
			{
				status = Mathf.Approximately(change, 0f) ? OrderApplySimplifiedEncounter.EndBattleStatusCarnageDescriptorName : OrderApplySimplifiedEncounter.EndBattleStatusDecisiveDefeatDescriptorName;
			}
			else if (Mathf.Abs(change) < 0.05f)
			{
				status = OrderApplySimplifiedEncounter.EndBattleStatusDrawDescriptorName;
			}
			else if (change > 0f)
			{
				status = (change < 0.2f) ? OrderApplySimplifiedEncounter.EndBattleStatusMinorVictoryDescriptorName : OrderApplySimplifiedEncounter.EndBattleStatusMajorVictoryDescriptorName;
				this.AddInstruction(new EncounterReportInstruction_EmpireReward(this.CurrentTime, new EncounterEmpireReward_Resource(this.Groups[i].EncounterEntityGUID, SimulationProperties.Empire.EmpireBattleWon, 1f)));
			}
			else
			{
				status = (change >= -0.2f) ? OrderApplySimplifiedEncounter.EndBattleStatusMinorDefeatDescriptorName : OrderApplySimplifiedEncounter.EndBattleStatusMajorDefeatDescriptorName;
			}

			this.AddInstruction(new EncounterReportInstruction_Descriptor(this.CurrentTime, this.Groups[i].EncounterEntityGUID, status, EncounterReportInstruction_Descriptor.ActionType.Add));
		}
	}

	public uint GenerateActionId()
	{
		return this.nextActionId++;
	}

	public ulong GenerateEncounterEntityGUID()
	{
		return this.nextEncounterEntityGUID++;
	}

	public void RaiseBattleSimulationEvent(EncounterEventType eventType, IBattleSimulationEntity initiator, IBattleSimulationEntity target, IEncounterReportInstructionsContainer instructionsContainer = null, bool fromFleet = true, uint actionId = 0)
	{
		this.raisedEvents.Add(new BattleSimulationEvent(eventType, this.CurrentTime, initiator, target, fromFleet, actionId));
		GameEntityGUID initiatorGUID = (initiator != null) ? initiator.EncounterEntityGUID : GameEntityGUID.Zero;
		EncounterReportInstruction_Event instruction = new EncounterReportInstruction_Event(this.CurrentTime, initiatorGUID, eventType);
		if (instructionsContainer != null)
		{
			instructionsContainer.AddInstruction(instruction);
		}
		else
		{
			this.AddInstruction(instruction);
		}

		// A citadel's salvo that hits a ship deals it the hit's damage.
		EncounterReportInstruction_Hit hit = instructionsContainer as EncounterReportInstruction_Hit;
		BattleSimulationShip ship = target as BattleSimulationShip;
		if (eventType == EncounterEventType.CitadelAttack_HitTarget && hit != null && ship != null && ship.Status == EncounterEntityStatus.Alive)
		{
			ship.ReceiveDamage(hit.Damage, hit);
		}
	}

	public float RandomRange(float min, float max)
	{
		return min + (float)this.random.NextDouble() * (max - min);
	}

	public void Register(BattleSimulationEntity entity)
	{
		if (entity == null || this.entitiesByGUID.ContainsKey(entity.EncounterEntityGUID))
		{
			return;
		}

		this.entitiesByGUID.Add(entity.EncounterEntityGUID, entity);
		// The entities the simulation makes (salvos) take GUIDs past those of the encounter's own.
		if ((ulong)entity.EncounterEntityGUID >= this.nextEncounterEntityGUID)
		{
			this.nextEncounterEntityGUID = (ulong)entity.EncounterEntityGUID + 1;
		}

		IBattleSimulationTarget target = entity as IBattleSimulationTarget;
		if (target != null)
		{
			this.targets.Add(target);
		}
	}

	public void RegisterBattleActionForEntity(IBattleSimulationEntity entity, BattleActionDefinition battleAction)
	{
		List<BattleActionDefinition> battleActions;
		if (!this.battleActionsByEntity.TryGetValue(entity, out battleActions))
		{
			battleActions = new List<BattleActionDefinition>();
			this.battleActionsByEntity.Add(entity, battleActions);
		}

		if (!battleActions.Contains(battleAction))
		{
			battleActions.Add(battleAction);
		}
	}

	public bool TryGetValue(GameEntityGUID encounterEntityGUID, out BattleSimulationEntity entity)
	{
		return this.entitiesByGUID.TryGetValue(encounterEntityGUID, out entity);
	}

	public void Unregister(BattleSimulationEntity entity)
	{
		if (entity == null)
		{
			return;
		}

		this.entitiesByGUID.Remove(entity.EncounterEntityGUID);
		IBattleSimulationTarget target = entity as IBattleSimulationTarget;
		if (target != null)
		{
			this.targets.Remove(target);
		}

		this.battleActionsByEntity.Remove(entity);
	}

	public void UnregisterBattleActionForEntity(IBattleSimulationEntity entity, BattleActionDefinition battleAction)
	{
		List<BattleActionDefinition> battleActions;
		if (this.battleActionsByEntity.TryGetValue(entity, out battleActions))
		{
			battleActions.Remove(battleAction);
		}
	}

	/// <summary>
	/// How the ships of a flotilla come into the battle: the time a ship takes to arrive, and the time between two ships.
	/// </summary>
	public class ShipSpawnParameters
	{
		public double ShipArrivalDuration { get; set; }

		public double DelayBetweenShips { get; set; }
	}

	/// <summary>
	/// Moves the clock one step and lets every group act.
	/// </summary>
	public void Update()
	{
		this.CurrentTime += this.DeltaTime;
		for (int i = 0; i < this.Groups.Length; i++)
		{
			if (this.Groups[i] != null)
			{
				this.Groups[i].PhaseUpdate(this);
			}
		}
	}
}
