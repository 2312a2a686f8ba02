/*
 * Models one salvo fired by a citadel weapon as an entity that flies in a straight line from its
 * launcher toward a predicted position over a fixed time. The weapon calls Ignite, which copies
 * the launcher's identity and builds the salvo's simulation object, and then Launch, which fixes
 * the start point, direction, distance and hit time. Each PhaseUpdate turns elapsed time into
 * distance, reports shields crossed along the way, and at the hit time applies the hit unless it
 * is a miss, then destroys the salvo. The salvo is also destroyed early if its target is lost or
 * its health falls to zero.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public class BattleSimulationCitadelSalvo : BattleSimulationEntity, IEncounterEntityCitadelModule, IEncounterEntityCitadel, IEncounterEntityGroup
{
	/// <summary>
	/// Set by Launch as hitTime minus the launch time; the weapon keeps this at 0.01 s or more, so
	/// progress divisions stay finite.
	/// </summary>
	protected double flightDuration;

	private static StaticString defaultSimulationClass = new StaticString("ClassCitadelSalvo");

	public GameEntityGUID CitadelEncounterGUID { get; private set; }

	public GameEntityGUID CitadelModuleEncounterGUID { get; private set; }

	public override EncounterEntityType Type => EncounterEntityType.CitadelSalvo;

	/// <summary>
	/// The launcher is reported as parent, and GetEntityTags also defers to it.
	/// </summary>
	public override IEncounterEntity Parent => Launcher;

	public bool Miss { get; protected set; }

	public IBattleSimulationTarget Target { get; protected set; }

	public IBattleSimulationEntity SubTarget { get; protected set; }

	public int ProjectilesCount { get; protected set; }

	public double LaunchTime { get; protected set; }

	public double HitTime { get; protected set; }

	public float DistanceToTravel { get; protected set; }

	public float DistanceTravelled { get; protected set; }

	public BattleSimulationCitadelModule_Weapon Launcher { get; private set; }

	public Vector3 StartingPosition { get; protected set; }

	public override double DestructionDuration => GetPropertyValue(SimulationProperties.Citadel_Salvo.DestructionDuration);

	public BattleSimulationCitadelSalvo(GameEntityGUID encounterEntityGUID)
	{
		EncounterEntityGUID = encounterEntityGUID;
	}

	public virtual void Ignite(BattleSimulation simulation, BattleSimulationCitadelModule_Weapon launcher, IBattleSimulationTarget target, IBattleSimulationEntity estimatedSubTarget)
	{
		// Launcher must be set before BuildSimulationObject, which reads its weapon definition.
		// The shot count is rounded to the nearest integer, so 2.6 becomes 3.
		Launcher = launcher;
		ProjectilesCount = Mathf.RoundToInt(launcher.GetPropertyValue(SimulationProperties.CitadelModule_Weapon.ShotsCountPerSalvo));
		Target = target;
		SubTarget = estimatedSubTarget;
		GroupEncounterGUID = launcher.GroupEncounterGUID;
		CitadelEncounterGUID = launcher.CitadelEncounterGUID;
		CitadelModuleEncounterGUID = launcher.CitadelModuleEncounterGUID;
		BattleSimulationEventController = launcher.BattleSimulationEventController;
		BuildSimulationObject();
	}

	public void Launch(bool miss, Vector3 targetPredictedPosition, double currentTime, double hitTime)
	{
		StartingPosition = Launcher.Position;
		Position = StartingPosition;
		// The salvo faces the predicted position; GetPositionAndRotationAtTime moves it along this
		// rotation's forward axis.
		Vector3 forward = Vector3.Normalize(targetPredictedPosition - Launcher.Position);
		Rotation = Quaternion.LookRotation(forward);
		Miss = miss;
		LaunchTime = currentTime;
		DistanceToTravel = Vector3.Distance(targetPredictedPosition, Launcher.Position);
		HitTime = hitTime;
		DistanceTravelled = 0f;
		flightDuration = hitTime - currentTime;
	}

	public override void PhaseStart(BattleSimulation simulation)
	{
	}

	public override void PhaseUpdate(BattleSimulation simulation)
	{
		// A destroyed salvo only plays out its destruction, because the next check returns for any
		// nonzero status.
		if (base.Status == EncounterEntityStatus.Destroyed)
		{
			UpdateDestruction(simulation);
		}
		if (!simulation.IsBattlePhase || base.Status != 0)
		{
			return;
		}
		// A lost or no longer zero-status target ends the salvo with no hit.
		if (Target == null || Target.Status != 0)
		{
			Destroy(simulation);
			return;
		}
		double elapsedTime = simulation.CurrentTime - LaunchTime;
		// flightProgress is the fraction of the flight done. For example, 1.5 s into a 3 s flight gives 0.5.
		float flightProgress = (float)(elapsedTime / flightDuration);
		// Progress is not clamped, so a tick past HitTime gives a distance beyond DistanceToTravel
		// and a negative distance left.
		float distanceTravelledNow = DistanceToTravel * flightProgress;
		// distanceLeftBefore is the distance left before this step and distanceLeftAfter the distance left after it. A shield
		// whose radius lies in [distanceLeftAfter, distanceLeftBefore) was crossed during this step, so it is reported only
		// once.
		float distanceLeftBefore = DistanceToTravel - DistanceTravelled;
		float distanceLeftAfter = DistanceToTravel - distanceTravelledNow;
		for (int i = 0; i < Target.ShieldData.Count; i++)
		{
			// Only active shields whose owner has a positive maximum shield are reported.
			if (Target.ShieldData[i].IsActive && Target.ShieldData[i].ShieldOwner.SimulationObject.GetPropertyValue(SimulationProperties.Ship.MaximumShield) > float.Epsilon)
			{
				float shieldRadius = Target.ShieldData[i].ShieldRadius;
				if (distanceLeftAfter <= shieldRadius && shieldRadius < distanceLeftBefore)
				{
					simulation.RaiseBattleSimulationEvent(EncounterEventType.CitadelAttack_HitShield, this, Target.ShieldData[i].ShieldOwner);
				}
			}
		}
		DistanceTravelled = distanceTravelledNow;
		// The hit is resolved before Destroy, so the hit events are raised before the salvo is
		// destroyed.
		if (simulation.CurrentTime >= HitTime)
		{
			HitTarget(simulation);
			Destroy(simulation);
		}
	}

	public override void PhaseEnd(BattleSimulation simulation)
	{
	}

	public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
	{
		double elapsedTime = time - LaunchTime;
		float flightProgress = (float)(elapsedTime / flightDuration);
		float distanceTravelledAtTime = DistanceToTravel * flightProgress;
		// Extrapolates linearly from StartingPosition with the same unclamped progress as
		// PhaseUpdate, so times outside the flight give points before the start or beyond the
		// predicted position.
		position = StartingPosition + Rotation * Vector3.forward * distanceTravelledAtTime;
		rotation = Rotation;
	}

	public override void UpdateStatus(IEncounterReportInstructionsContainer instructionsContainer)
	{
		base.UpdateStatus(instructionsContainer);
		// Only salvos with a positive maximum health can be shot down; when the maximum is near
		// zero, a health of 0 does not destroy them.
		if (base.Status == EncounterEntityStatus.Alive && GetPropertyValue(SimulationProperties.Citadel_Salvo.MaximumHealth) > 1E-05f && GetPropertyValue(SimulationProperties.Citadel_Salvo.Health) <= 0f)
		{
			Destroy(instructionsContainer);
		}
	}

	public override EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
	{
		// Tags come from the launcher relative to the reference entity, so the salvo shares its
		// weapon's relations; without a launcher, no tags apply.
		if (Launcher != null)
		{
			return global::EncounterEntity.GetEntityTags(Launcher, referenceEntity);
		}
		return EncounterEntityTags.None;
	}

	protected override void Dispose(bool disposing)
	{
		if (!disposed)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				Launcher = null;
				Target = null;
				disposed = true;
			}
		}
	}

	private void BuildSimulationObject()
	{
		// The class descriptor is optional, but a missing salvo definition throws. The silent
		// Refresh makes MaximumHealth reflect all descriptors before Health is set to it, and the
		// final Refresh applies that base value.
		base.SimulationObject = new SimulationObject("CitadelProjectile#" + EncounterEntityGUID);
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
		Encounter.AssertNotNull(database);
		SimulationDescriptor value = null;
		if (database.TryGetValue(defaultSimulationClass, out value))
		{
			AddDescriptor(value, silent: true);
		}
		SalvoDefinition salvoDefinition = Launcher.WeaponModuleDefinition.GetSalvoDefinition();
		if (salvoDefinition == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The salvo's launcher does not have any salvo definition.");
		}
		foreach (SimulationDescriptor descriptor in salvoDefinition.GetDescriptors())
		{
			AddDescriptor(descriptor, silent: true);
		}
		Refresh(silent: true);
		SetPropertyBaseValue(SimulationProperties.Citadel_Salvo.Health, GetPropertyValue(SimulationProperties.Citadel_Salvo.MaximumHealth));
		Refresh();
	}

	private void HitTarget(BattleSimulation simulation)
	{
		// The sub-target is resolved again at hit time, starting from the one chosen during
		// preparation.
		SubTarget = Target.GetEntityToTargetAtTime(Launcher, LaunchTime, HitTime, SubTarget);
		// A miss raises no events and adds no instruction; a hit raises the prepare, hit and
		// post-hit events in that order, with the same Hit instruction passed to the last two.
		if (!Miss)
		{
			simulation.RaiseBattleSimulationEvent(EncounterEventType.CitadelAttack_PrepareHitTarget, this, SubTarget);
			EncounterReportInstruction_Hit encounterReportInstruction_Hit = new EncounterReportInstruction_Hit(simulation.CurrentTime, this, Launcher, SubTarget, GetPropertyValue(SimulationProperties.Citadel_Salvo.EffectiveDamage));
			simulation.AddInstruction(encounterReportInstruction_Hit);
			simulation.RaiseBattleSimulationEvent(EncounterEventType.CitadelAttack_HitTarget, this, SubTarget, encounterReportInstruction_Hit);
			simulation.RaiseBattleSimulationEvent(EncounterEventType.CitadelAttack_PostHitTarget, this, SubTarget, encounterReportInstruction_Hit);
		}
	}
}
