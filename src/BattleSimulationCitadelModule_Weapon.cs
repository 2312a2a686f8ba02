/*
 * Runs one citadel weapon module through a timed cycle of Ready, Preparation, Shooting and
 * Recovering, and owns the salvos it fires. Each PhaseUpdate first advances existing salvos, and
 * then, once ignited and in the battle phase, steps the status machine. When the weapon is Ready
 * and its prerequisites pass, it scores every valid target, keeps the best one and starts
 * preparation. When preparation ends, StartShooting builds a salvo child, rolls critical and hit
 * chances and launches it toward the predicted position. Salvos move from activeSalvos to
 * salvosBeingDestroyed once their status is nonzero, and they are unregistered once fully
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using System.Linq;
public class BattleSimulationCitadelModule_Weapon : BattleSimulationCitadelModule
{
	/// <summary>
	/// Ready is the first member and so the zero value, which CanAttack tests for with
	/// CurrentStatus != 0.
	/// </summary>
	public enum WeaponStatus
	{
		Ready,
		Preparation,
		Shooting,
		Recovering
	}

	/// <summary>
	/// One scored candidate built by GetBestTarget; sorting a list of these uses CompareTo, so the
	/// first element is the chosen target.
	/// </summary>
	public struct TargetData : IComparable<TargetData>
	{
		public IBattleSimulationTarget Target;

		public Vector3 TargetPredictedPosition;

		public double HitEstimatedTime;

		public float Score;

		public TargetData(IBattleSimulationTarget target, double hitEstimatedTime, Vector3 targetPredictedPosition, float score)
		{
			Target = target;
			HitEstimatedTime = hitEstimatedTime;
			TargetPredictedPosition = targetPredictedPosition;
			Score = score;
		}

		public int CompareTo(TargetData other)
		{
			// Comparing other to this sorts by descending Score, so scores 5 and 3 come out as 5
			// then 3; equal scores fall back to ascending EncounterEntityGUID.
			int compareResult = other.Score.CompareTo(Score);
			if (compareResult == 0)
			{
				compareResult = Target.EncounterEntityGUID.CompareTo(other.Target.EncounterEntityGUID);
			}
			return compareResult;
		}
	}

	/// <summary>
	/// Snapshot of the target chosen when preparation starts, kept in currentTargetData until
	/// StartShooting consumes it.
	/// </summary>
	public struct ShootingData
	{
		public uint ActionId;

		public IBattleSimulationTarget Target;

		public IBattleSimulationEntity EstimatedSubTarget;

		public Vector3 EstimatedPosition;

		public double HitTime;

		/// <summary>
		/// Rechecked during preparation and again when shooting starts, because the target may have
		/// died while the weapon was preparing.
		/// </summary>
		public bool IsTargetValid => Target != null && Target.Status == EncounterEntityStatus.Alive;

		public ShootingData(uint actionId, IBattleSimulationTarget target, IBattleSimulationEntity estimatedSubTarget, Vector3 targetEstimatedPosition, double targetHitTime)
		{
			Target = target;
			EstimatedSubTarget = estimatedSubTarget;
			EstimatedPosition = targetEstimatedPosition;
			HitTime = targetHitTime;
			ActionId = actionId;
		}
	}

	/// <summary>
	/// Built in Ignite around the module's simulation object and passed to the definition's
	/// prerequisite check in CanAttack.
	/// </summary>
	private PrerequisiteContext attackPrerequisiteContext;

	private static readonly StaticString CriticalHitDescriptorName = "CitadelCriticalHit";

	private static WeaponStatus defaultWeaponStatus = WeaponStatus.Ready;

	/// <summary>
	/// Shared by all weapon instances through CriticalHitDescriptor; if the database has no entry
	/// it stays null, and the lookup is repeated on each access.
	/// </summary>
	private static SimulationDescriptor criticalHitDescriptor = null;

	private ShootingData currentTargetData;

	/// <summary>
	/// Reused across GetBestTarget calls and cleared at the start of each search, so it only holds
	/// the candidates from the last search.
	/// </summary>
	private List<TargetData> validTargets = new List<TargetData>();

	private List<BattleSimulationCitadelSalvo> activeSalvos = new List<BattleSimulationCitadelSalvo>();

	/// <summary>
	/// Salvos with a nonzero status wait here and keep getting phase calls until
	/// HasBeenFullyDestroyed lets UpdateSalvos unregister them.
	/// </summary>
	private List<BattleSimulationCitadelSalvo> salvosBeingDestroyed = new List<BattleSimulationCitadelSalvo>();

	/// <summary>
	/// Holds the weapon definition, added in Ignite, and is handed to ComputeTargetScore as its
	/// list of criterion holders.
	/// </summary>
	private List<IWeaponTargetSortingCriterionHolder> targetingSortingCriterionMultipliers = new List<IWeaponTargetSortingCriterionHolder>();

	public static SimulationDescriptor CriticalHitDescriptor
	{
		get
		{
			if (criticalHitDescriptor == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
				database.TryGetValue(CriticalHitDescriptorName, out criticalHitDescriptor);
			}
			return criticalHitDescriptor;
		}
	}

	public BasicWeaponModuleDefinition WeaponModuleDefinition { get; private set; }

	public WeaponStatus CurrentStatus { get; private set; }

	public double CurrentStatusEndTime { get; private set; }

	public BattleSimulationCitadelModule_Weapon()
	{
		activeSalvos = new List<BattleSimulationCitadelSalvo>();
	}

	/// <summary>
	/// Throws before setting any state if the module's definition is not a
	/// BasicWeaponModuleDefinition. The prerequisite context reads base.SimulationObject, so it is
	/// created only after the base Ignite enumerator has been yielded.
	/// </summary>
	public override IEnumerator Ignite(BattleSimulation simulation, EncounterCitadelModule referenceModule, BattleSimulationCitadel parent)
	{
		if (referenceModule.Module.Definition is BasicWeaponModuleDefinition)
		{
			WeaponModuleDefinition = (referenceModule.Module.Definition as BasicWeaponModuleDefinition);
		}
		else
		{
			throw new Cyrotor.Diagnostics.Exception("The weapon citadel module {0} is not driven by a WeaponModuleDefinition", referenceModule.Module.Name);
		}
		targetingSortingCriterionMultipliers.Add(WeaponModuleDefinition);
		SetCurrentStatus(defaultWeaponStatus);
		yield return base.Ignite(simulation, referenceModule, parent);
		attackPrerequisiteContext = new PrerequisiteContext(base.SimulationObject);
		attackPrerequisiteContext.Register("Weapon", base.SimulationObject);
	}

	public override void PhaseStart(BattleSimulation simulation)
	{
		// Forwards the phase start to both salvo lists, including salvos still in their
		// destruction.
		for (int i = 0; i < activeSalvos.Count; i++)
		{
			activeSalvos[i].PhaseStart(simulation);
		}
		for (int j = 0; j < salvosBeingDestroyed.Count; j++)
		{
			salvosBeingDestroyed[j].PhaseStart(simulation);
		}
	}

	public override void PhaseUpdate(BattleSimulation simulation)
	{
		// Salvos are updated before the ignition and battle-phase check, so salvos in flight or
		// being destroyed keep advancing even when the weapon itself does nothing this tick.
		UpdateSalvos(simulation);
		base.PhaseUpdate(simulation);
		if (!ignited || !simulation.IsBattlePhase)
		{
			return;
		}
		// These run in cycle order, so one tick can cascade: if ShootingDuration is 0 and Cooldown
		// is no more than the two durations, Preparation, Shooting and Recovering all end in this
		// tick, and CanAttack below can start a new preparation at once.
		UpdatePreparation(simulation);
		UpdateShooting(simulation);
		UpdateRecovering(simulation);
		if (!CanAttack())
		{
			return;
		}
		Vector3 targetPredictedPosition = Vector3.zero;
		// The base duration is scaled by a random factor drawn between the min and max properties;
		// for example, 2 s with a factor of 1.1 gives 2.2 s before the clamp.
		float propertyValue = GetPropertyValue(SimulationProperties.CitadelModule_Weapon.PreparationDuration);
		propertyValue *= simulation.RandomRange(GetPropertyValue(SimulationProperties.CitadelModule_Weapon.PreparationDurationFactorMin), GetPropertyValue(SimulationProperties.CitadelModule_Weapon.PreparationDurationFactorMax));
		propertyValue = simulation.ClampDurationAccordingToDeltaTime(propertyValue);
		double preparationEndTime = simulation.CurrentTime + (double)propertyValue;
		double hitEstimatedTime = preparationEndTime;
		// Targets are judged at the time preparation ends, so predicted positions are taken at
		// that end time plus the travel time.
		IBattleSimulationTarget bestTarget = GetBestTarget(simulation.Targets, preparationEndTime, simulation.Obstacles, out hitEstimatedTime, out targetPredictedPosition);
		if (bestTarget != null)
		{
			StartShootingPreparation(bestTarget, propertyValue, targetPredictedPosition, hitEstimatedTime, simulation);
		}
	}

	public override void PhaseEnd(BattleSimulation simulation)
	{
		for (int i = 0; i < activeSalvos.Count; i++)
		{
			activeSalvos[i].PhaseEnd(simulation);
		}
		for (int j = 0; j < salvosBeingDestroyed.Count; j++)
		{
			salvosBeingDestroyed[j].PhaseEnd(simulation);
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposed)
		{
			return;
		}
		// Base disposal runs first; then each owned salvo in both lists is disposed and both lists
		// are emptied.
		base.Dispose(disposing);
		if (disposing)
		{
			WeaponModuleDefinition = null;
			validTargets.Clear();
			for (int i = 0; i < activeSalvos.Count; i++)
			{
				activeSalvos[i].Dispose();
				activeSalvos[i] = null;
			}
			activeSalvos.Clear();
			for (int j = 0; j < salvosBeingDestroyed.Count; j++)
			{
				salvosBeingDestroyed[j].Dispose();
				salvosBeingDestroyed[j] = null;
			}
			salvosBeingDestroyed.Clear();
			disposed = true;
		}
	}

	private void UpdateSalvos(BattleSimulation simulation)
	{
		// removedSalvo records whether a salvo child was removed, so that stats are refreshed once
		// after the loops.
		bool removedSalvo = false;
		// Dying salvos are handled first; RemoveAt followed by i-- keeps the index on the element
		// that shifted into the removed slot.
		for (int i = 0; i < salvosBeingDestroyed.Count; i++)
		{
			salvosBeingDestroyed[i].PhaseUpdate(simulation);
			if (!salvosBeingDestroyed[i].HasBeenFullyDestroyed)
			{
				continue;
			}
			// A fully destroyed salvo is detached from this module, unregistered and handed to the
			// simulation's destroyed list, in that order.
			RemoveChild(salvosBeingDestroyed[i]);
			simulation.Unregister(salvosBeingDestroyed[i]);
			simulation.AddDestroyedSalvo(salvosBeingDestroyed[i]);
			salvosBeingDestroyed.RemoveAt(i);
			i--;
			removedSalvo = true;
		}
		for (int j = 0; j < activeSalvos.Count; j++)
		{
			if (activeSalvos[j].Status == EncounterEntityStatus.Alive)
			{
				activeSalvos[j].PhaseUpdate(simulation);
			}
			// A salvo with a nonzero status moves to the dying list and releases the targeter
			// registered in StartShootingPreparation; its first destruction update then comes from
			// the dying loop on the next call.
			if (activeSalvos[j].Status != 0)
			{
				salvosBeingDestroyed.Add(activeSalvos[j]);
				activeSalvos[j].Target.RemoveTargeter();
				activeSalvos.RemoveAt(j);
				j--;
			}
		}
		if (removedSalvo)
		{
			Refresh(silent: false);
		}
	}

	private void UpdatePreparation(BattleSimulation simulation)
	{
		// If the target is gone, preparation ends early and the weapon returns to Ready; otherwise
		// the weapon fires once the preparation end time is reached.
		if (CurrentStatus == WeaponStatus.Preparation)
		{
			if (!currentTargetData.IsTargetValid)
			{
				SetCurrentStatus(WeaponStatus.Ready);
			}
			else if (simulation.CurrentTime >= CurrentStatusEndTime)
			{
				StartShooting(currentTargetData, simulation);
			}
		}
	}

	private void UpdateShooting(BattleSimulation simulation)
	{
		if (CurrentStatus == WeaponStatus.Shooting && simulation.CurrentTime >= CurrentStatusEndTime)
		{
			// Recovery is whatever remains of the cooldown after the base shooting and preparation
			// durations, floored at 0; for example, Cooldown 5, ShootingDuration 1 and
			// PreparationDuration 1.5 leave 2.5 s. The randomised preparation time is not used
			// here.
			float recoveryDuration = GetPropertyValue(SimulationProperties.CitadelModule_Weapon.Cooldown);
			recoveryDuration -= GetPropertyValue(SimulationProperties.CitadelModule_Weapon.ShootingDuration);
			recoveryDuration -= GetPropertyValue(SimulationProperties.CitadelModule_Weapon.PreparationDuration);
			if (recoveryDuration < 0f)
			{
				recoveryDuration = 0f;
			}
			SetCurrentStatus(WeaponStatus.Recovering, simulation.CurrentTime + (double)recoveryDuration);
		}
	}

	private void UpdateRecovering(BattleSimulation simulation)
	{
		if (CurrentStatus == WeaponStatus.Recovering && simulation.CurrentTime >= CurrentStatusEndTime)
		{
			SetCurrentStatus(WeaponStatus.Ready);
		}
	}

	/// <summary>
	/// Statuses without a timer, such as Ready, get an end time of -1, which no update method reads
	/// while in Ready.
	/// </summary>
	private void SetCurrentStatus(WeaponStatus status, double statusEndTime = -1.0)
	{
		CurrentStatus = status;
		CurrentStatusEndTime = statusEndTime;
	}

	private bool IsTargetValid(IBattleSimulationTarget target)
	{
		// Own-group targets, targets with a nonzero status and targets marked CannotBeTargeted are
		// rejected before the definition's own check is reached.
		if (target.GroupEncounterGUID == GroupEncounterGUID)
		{
			return false;
		}
		if (target.Status != 0)
		{
			return false;
		}
		if (target.SimulationObject.GetPropertyValue(SimulationProperties.EncounterShip.CannotBeTargeted) > 0f)
		{
			return false;
		}
		if (!WeaponModuleDefinition.IsTargetValid(target))
		{
			return false;
		}
		return true;
	}

	private bool CanAttack()
	{
		// Attacks start only from Ready, the zero status, and only when the definition's
		// prerequisites hold for the weapon context.
		if (CurrentStatus != 0)
		{
			return false;
		}
		return WeaponModuleDefinition.CheckAttackPrerequisites(attackPrerequisiteContext);
	}

	private IBattleSimulationTarget GetBestTarget(ReadOnlyCollection<IBattleSimulationTarget> targets, double shootingStartTime, List<EncounterObstacleDefinition> obstacles, out double hitEstimatedTime, out Vector3 targetPredictedPosition)
	{
		// When nothing qualifies, null is returned and the out values keep these defaults: a zero
		// position and shootingStartTime.
		targetPredictedPosition = Vector3.zero;
		hitEstimatedTime = shootingStartTime;
		validTargets.Clear();
		float propertyValue = GetPropertyValue(SimulationProperties.CitadelModule_Weapon.ShootTravelTime);
		for (int i = 0; i < targets.Count; i++)
		{
			IBattleSimulationTarget battleSimulationTarget = targets[i];
			if (!IsTargetValid(battleSimulationTarget))
			{
				continue;
			}
			double estimatedHitTime = shootingStartTime;
			// Every candidate gets the same hit time. A non-positive travel time is replaced by a
			// small positive offset, so the hit time always lies after the shooting start.
			if (propertyValue > 0f)
			{
				estimatedHitTime += (double)propertyValue;
			}
			else
			{
				estimatedHitTime += 0.00999999977648258;
			}
			battleSimulationTarget.GetPositionAndRotationAtTime(estimatedHitTime, out var position, out var _);
			float score = WeaponModuleDefinition.ComputeTargetScore(battleSimulationTarget, targetingSortingCriterionMultipliers);
			validTargets.Add(new TargetData(battleSimulationTarget, estimatedHitTime, position, score));
		}
		if (validTargets.Count == 0)
		{
			return null;
		}
		// A single candidate skips the sort; after sorting, index 0 holds the highest score.
		if (validTargets.Count > 1)
		{
			validTargets.Sort();
		}
		targetPredictedPosition = validTargets[0].TargetPredictedPosition;
		hitEstimatedTime = validTargets[0].HitEstimatedTime;
		return validTargets[0].Target;
	}

	private void StartShootingPreparation(IBattleSimulationTarget target, double preparationDuration, Vector3 targetPredictedPosition, double targetHitTime, BattleSimulation simulation)
	{
		if (target == null)
		{
			return;
		}
		// Registers this weapon as a targeter on the target, which UpdateSalvos or StartShooting
		// later releases. The sub-entity expected to be hit is resolved for targetHitTime.
		target.AddTargeter();
		currentTargetData = new ShootingData(simulation.GenerateActionId(), target, target.GetEntityToTargetAtTime(this, simulation.CurrentTime, targetHitTime), targetPredictedPosition, targetHitTime);
		double preparationEndTime = simulation.CurrentTime + preparationDuration;
		// Preparation never outlasts the estimated hit time; for example, with now at 10, a
		// duration of 3 and a hit time of 12.5, preparation ends at 12.5.
		if (preparationEndTime > targetHitTime)
		{
			preparationEndTime = targetHitTime;
		}
		SetCurrentStatus(WeaponStatus.Preparation, preparationEndTime);
		// The report carries the unclamped preparation duration and the action id that the later
		// salvo events reuse.
		simulation.AddInstruction(new EncounterReportInstruction_PrepareCitadelAttack(simulation.CurrentTime, this, preparationDuration, currentTargetData.Target, currentTargetData.EstimatedSubTarget, currentTargetData.HitTime, currentTargetData.ActionId));
	}

	private void StartShooting(ShootingData targetData, BattleSimulation simulation)
	{
		// If the target died during preparation, the targeter is released and the weapon returns
		// to Ready without firing.
		if (!targetData.IsTargetValid)
		{
			if (targetData.Target != null)
			{
				targetData.Target.RemoveTargeter();
			}
			SetCurrentStatus(WeaponStatus.Ready);
			return;
		}
		BattleSimulationCitadelSalvo battleSimulationCitadelSalvo = new BattleSimulationCitadelSalvo(simulation.GenerateEncounterEntityGUID());
		// Salvo Ignite builds the salvo's simulation object from this launcher's definition, so it
		// must run before descriptors are added or properties are read.
		battleSimulationCitadelSalvo.Ignite(simulation, this, targetData.Target, targetData.EstimatedSubTarget);
		AddChild(battleSimulationCitadelSalvo);
		float criticalHitRoll = simulation.RandomRange(0f, 1f);
		// The critical descriptor is added silently and applied by the Refresh below, so the
		// accuracy read afterwards already includes it.
		if (criticalHitRoll <= GetPropertyValue(SimulationProperties.CitadelModule_Weapon.CriticalHitChance) && CriticalHitDescriptor != null)
		{
			battleSimulationCitadelSalvo.AddDescriptor(CriticalHitDescriptor, silent: true);
		}
		battleSimulationCitadelSalvo.Refresh(silent: false);
		simulation.Register(battleSimulationCitadelSalvo);
		double currentTime = simulation.CurrentTime;
		// The hit time is kept at least 0.01 s after launch, so the salvo's flight duration, used
		// as a divisor, stays positive.
		double hitTime = Math.Max(currentTime + 0.01, targetData.HitTime);
		float targetEvasion = targetData.Target.SimulationObject.GetPropertyValue(SimulationProperties.Ship.Evasion);
		float salvoAccuracy = battleSimulationCitadelSalvo.GetPropertyValue(SimulationProperties.CitadelModule_Weapon.Accuracy);
		// Accuracy 0.9 against evasion 0.3 gives a chance of 0.6, so a roll of 0.55 hits and a
		// roll of 0.65 misses.
		float hitChance = Mathf.Clamp01(salvoAccuracy - targetEvasion);
		float hitRoll = simulation.RandomRange(0f, 1f);
		bool miss = true;
		if (hitRoll <= hitChance)
		{
			miss = false;
		}
		// A miss still flies and is tracked; the outcome is only applied when the salvo reaches
		// its hit time.
		battleSimulationCitadelSalvo.Launch(miss, targetData.EstimatedPosition, currentTime, hitTime);
		activeSalvos.Add(battleSimulationCitadelSalvo);
		// Shooting lasts ShootingDuration from now, after which UpdateShooting moves the weapon to
		// Recovering.
		SetCurrentStatus(WeaponStatus.Shooting, simulation.CurrentTime + GetPropertyValue(SimulationProperties.CitadelModule_Weapon.ShootingDuration));
		Refresh();
		simulation.RaiseBattleSimulationEvent(EncounterEventType.CitadelAttack_SalvoLaunched, battleSimulationCitadelSalvo, targetData.Target, null, fromFleet: false, currentTargetData.ActionId);
		simulation.AddInstruction(new EncounterReportInstruction_CreateCitadelSalvo(currentTime, battleSimulationCitadelSalvo, currentTargetData.ActionId));
	}
}
