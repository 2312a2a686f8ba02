/*
 * Animates a citadel weapon's salvo. When fired, it spawns one projectile for each fake target of
 * a flotilla target, or a single projectile for any other target. Each projectile flies from the
 * launcher's turret (or from the launcher) to the target's predicted position at hit time.
 * UpdateEntity moves, turns and scales each projectile along curves from the weapon definition,
 * then swaps it for its explosion on arrival. Ignite must run before updates, and
 * OnDestructionComplete and Release drop the launcher and destroy the spawned objects.
 */
#region

using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Audio;
using UnityEngine;

#endregion

public class GalaxyEncounterCitadelSalvo : GalaxyEncounterEntity
{
	/// <summary>
	/// Upper bound of the random delay added to each fake-target projectile, in the same units as
	/// startTime and hitTime; Random.Range on floats can return any value from 0 to 0.5 inclusive.
	/// </summary>
	private static readonly float ProjectileTimeVariation = 0.5f;

	/// <summary>
	/// One entry per spawned projectile: Ignite fills it, UpdateEntity advances it and
	/// ReleaseProjectiles empties it.
	/// </summary>
	private List<ProjectileData> projectiles = new List<ProjectileData>();

	public GalaxyEncounterCitadelModule_Weapon Launcher { get; private set; }

	public GalaxyEncounterEntity Target { get; private set; }

	/// <summary>
	/// The salvo's own local scale captured at Ignite; each projectile root's scale is this
	/// multiplied by the weapon's size curve value.
	/// </summary>
	public Vector3 StartSize { get; private set; }

	/// <summary>
	/// Returns null, so the inherited Status reads Alive, Name reads null and the other simulation
	/// lookups fall back to their defaults.
	/// </summary>
	public override EncounterEntity EncounterEntity
	{
		get
		{
			return null;
		}
	}

	public override IEncounterEntity Parent
	{
		get
		{
			return this.Launcher;
		}
	}

	public override EncounterEntityType Type
	{
		get
		{
			return EncounterEntityType.CitadelSalvo;
		}
	}

	public override bool IsTrackedByDirector
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// startTime and hitTime are on the same clock as the currentTime later passed to UpdateEntity.
	/// The asserts check that launcher is a GalaxyEncounterCitadelModule_Weapon with a weapon
	/// definition and a projectile prefab.
	/// </summary>
	public void Ignite(GameEntityGUID encounterEntityGUID, GalaxyEncounterEntity launcher, GalaxyEncounterEntity target, double hitTime, double startTime)
	{
		this.EncounterEntityGUID = encounterEntityGUID;
		this.Launcher = (launcher as GalaxyEncounterCitadelModule_Weapon);
		Game.AssertNotNull(this.Launcher);
		Game.AssertNotNull(this.Launcher.GalaxyCitadelWeaponDefinition);
		Game.AssertNotNull(this.Launcher.GalaxyCitadelWeaponDefinition.ProjectilePrefab);
		// Clearing both flags lets an entity that went through destruction be ignited again;
		// OnDestructionComplete only cleans up while HasBeenDestroyed is false.
		base.HasBeenDestroyed = false;
		base.IsBeingDestroyed = false;
		Vector3 launchPosition;
		// Projectiles leave from the turret's transform when there is one, otherwise from the
		// launcher's cached Position.
		if (this.Launcher.Turret != null)
		{
			launchPosition = this.Launcher.Turret.transform.position;
		}
		else
		{
			launchPosition = launcher.Position;
		}
		this.StartSize = base.transform.localScale;
		this.projectiles.Clear();
		GalaxyEncounterFlotilla galaxyEncounterFlotilla = target as GalaxyEncounterFlotilla;
		if (galaxyEncounterFlotilla != null)
		{
			// A flotilla gets one projectile per fake target, each aimed at that target's own
			// predicted point. Null entries are skipped but keep their index, so projectile names
			// can have gaps.
			int fakeTargetsCount = galaxyEncounterFlotilla.GetFakeTargetsCount();
			for (int i = 0; i < fakeTargetsCount; i++)
			{
				IGalaxyTarget fakeTargetAt = galaxyEncounterFlotilla.GetFakeTargetAt(i);
				if (fakeTargetAt != null)
				{
					// Applying the predicted collider matrix to the origin gives the collider's
					// world position at hitTime.
					Vector3 targetPosition = fakeTargetAt.GetPredictedPositionInfo((float)hitTime, 0f).MultiplyPoint(Vector3.zero);
					// The same offset shifts both start and hit time, so each flight still lasts
					// hitTime - startTime: with startTime 10, hitTime 12 and offset 0.3, the
					// projectile flies from 10.3 to 12.3.
					float timeOffset = UnityEngine.Random.Range(0f, GalaxyEncounterCitadelSalvo.ProjectileTimeVariation);
					Quaternion lookRotation = Quaternion.LookRotation(targetPosition - launchPosition);
					ProjectileData projectile = this.SpawnProjectile(i, startTime + timeOffset, hitTime + timeOffset, launchPosition, lookRotation, targetPosition);
					this.projectiles.Add(projectile);
				}
			}
		}
		else
		{
			Vector3 targetPosition;
			Quaternion targetRotation;
			// Any other target gets a single projectile aimed at its position at hitTime, with no
			// random delay.
			target.GetPositionAndRotationAtTime(hitTime, out targetPosition, out targetRotation, false, 0u);
			Quaternion lookRotation = Quaternion.LookRotation(targetPosition - launchPosition);
			ProjectileData projectile = this.SpawnProjectile(0, startTime, hitTime, launchPosition, lookRotation, targetPosition);
			this.projectiles.Add(projectile);
		}
	}

	/// <summary>
	/// Runs the base update, then advances every projectile that has not yet arrived; nothing moves
	/// while Launcher is null, as after destruction or release.
	/// </summary>
	public override void UpdateEntity(double currentTime)
	{
		base.UpdateEntity(currentTime);
		if (this.Launcher != null)
		{
			for (int i = 0; i < this.projectiles.Count; i++)
			{
				ProjectileData projectileData = this.projectiles[i];
				if (!projectileData.Destroyed)
				{
					// Fraction of the flight elapsed, clamped to 0..1: with StartTime 10, EndTime
					// 12 and currentTime 11 it is 0.5. Before StartTime the projectile stays at
					// the launch point, and after EndTime it sits at the target.
					float progress = Mathf.Clamp01((float)((currentTime - projectileData.StartTime) / (projectileData.EndTime - projectileData.StartTime)));
					// The three curves map that fraction to lerp, slerp and scale ratios, so the
					// weapon definition shapes speed, turning and growth.
					float positionRatio = this.Launcher.GalaxyCitadelWeaponDefinition.PositionInterpolationCurve.Evaluate(progress);
					float rotationRatio = this.Launcher.GalaxyCitadelWeaponDefinition.RotationInterpolationCurve.Evaluate(progress);
					float sizeRatio = this.Launcher.GalaxyCitadelWeaponDefinition.SizeAnimationCurve.Evaluate(progress);
					projectileData.RootTransform.position = Vector3.Lerp(projectileData.StartPosition, projectileData.EndPosition, positionRatio);
					// SpawnProjectile sets StartRotation and EndRotation to the same launch look
					// rotation, so this slerp keeps that heading.
					projectileData.RootTransform.rotation = Quaternion.Slerp(projectileData.StartRotation, projectileData.EndRotation, rotationRatio);
					projectileData.RootTransform.localScale = this.StartSize * sizeRatio;
					// The pose above is applied first, so the explosion appears at the target
					// point. Setting Destroyed makes the hide, explosion and sound happen only
					// once.
					if (currentTime >= projectileData.EndTime)
					{
						projectileData.Destroyed = true;
						if (projectileData.ProjectileObject != null)
						{
							projectileData.ProjectileObject.SetActive(false);
						}
						if (projectileData.ExplosionObject != null)
						{
							projectileData.ExplosionObject.SetActive(true);
							// SpawnProjectile added this AudioEmitter to the root; the sound is
							// posted only once the emitter reports Initialized.
							AudioEmitter audioEmitter = projectileData.RootTransform.gameObject.GetComponent<AudioEmitter>();
							if (audioEmitter != null && audioEmitter.Initialized)
							{
								audioEmitter.PostEvent(this.Launcher.GalaxyCitadelWeaponDefinition.ExplosionAudioMaterial);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Cleanup runs only on the first call; the base call sets HasBeenDestroyed, so later calls do
	/// nothing until Ignite clears it again.
	/// </summary>
	public override void OnDestructionComplete()
	{
		if (!base.HasBeenDestroyed)
		{
			this.Launcher = null;
			this.Target = null;
			this.EncounterEntityGUID = GameEntityGUID.Zero;
			this.ReleaseProjectiles();
			base.OnDestructionComplete();
		}
	}

	/// <summary>
	/// Releases the base alteration controller and collider data, then detaches the launcher and
	/// destroys every projectile object; the null Launcher also stops UpdateEntity from moving
	/// anything.
	/// </summary>
	public override void Release()
	{
		base.Release();
		this.Launcher = null;
		this.Target = null;
		this.ReleaseProjectiles();
		this.EncounterEntityGUID = GameEntityGUID.Zero;
	}

	/// <summary>
	/// Adds a destruction alteration to the base set before the controller is ignited.
	/// </summary>
	protected override void BuildAlterations()
	{
		base.BuildAlterations();
		this.AlterationController.AddAlteration(new Alteration_Destruction());
	}

	/// <summary>
	/// Builds and ignites the alteration controller when Unity starts the component.
	/// </summary>
	protected override IEnumerator Start()
	{
		yield return base.StartCoroutine(this.BuildAlterationController());
		yield break;
	}

	/// <summary>
	/// Destroying each root also destroys its child projectile and explosion instances; the list is
	/// emptied afterwards.
	/// </summary>
	private void ReleaseProjectiles()
	{
		for (int i = 0; i < this.projectiles.Count; i++)
		{
			ProjectileData projectileData = this.projectiles[i];
			if (projectileData.RootTransform.gameObject != null)
			{
				UnityEngine.Object.DestroyImmediate(projectileData.RootTransform.gameObject);
			}
		}
		this.projectiles.Clear();
	}

	/// <summary>
	/// Builds one projectile: an empty root under the salvo that holds an AudioEmitter, with the
	/// projectile and explosion prefabs instantiated as children at zero local offset.
	/// </summary>
	private ProjectileData SpawnProjectile(int index, double startTime, double endTime, Vector3 startPosition, Quaternion startRotation, Vector3 targetPosition)
	{
		ProjectileData projectileData = new ProjectileData();
		GameObject gameObject = new GameObject();
		gameObject.AddComponent<AudioEmitter>();
		gameObject.name = base.name + "_Projectile#" + index;
		// Although the root is parented under the salvo, UpdateEntity sets its world position,
		// rotation and local scale every frame.
		gameObject.transform.parent = base.transform;
		projectileData.RootTransform = gameObject.transform;
		projectileData.ProjectileObject = UnityEngine.Object.Instantiate(this.Launcher.GalaxyCitadelWeaponDefinition.ProjectilePrefab, projectileData.RootTransform);
		projectileData.ProjectileObject.transform.localPosition = Vector3.zero;
		projectileData.ProjectileObject.transform.localRotation = Quaternion.identity;
		projectileData.ExplosionObject = UnityEngine.Object.Instantiate(this.Launcher.GalaxyCitadelWeaponDefinition.ExplosionPrefab, projectileData.RootTransform);
		projectileData.ExplosionObject.transform.localPosition = Vector3.zero;
		projectileData.ExplosionObject.transform.localRotation = Quaternion.identity;
		projectileData.ExplosionObject.SetActive(false);
		projectileData.StartTime = startTime;
		projectileData.EndTime = endTime;
		projectileData.StartPosition = startPosition;
		projectileData.EndPosition = targetPosition;
		projectileData.StartRotation = startRotation;
		projectileData.EndRotation = startRotation;
		return projectileData;
	}

	/// <summary>
	/// Per-projectile flight state: the root transform and its two child instances, the start and
	/// end pose, the time window, and whether the projectile has already arrived.
	/// </summary>
	public class ProjectileData
	{
		public Transform RootTransform;

		public GameObject ProjectileObject;

		public GameObject ExplosionObject;

		public Vector3 StartPosition;

		public Vector3 EndPosition;

		public Quaternion StartRotation;

		public Quaternion EndRotation;

		public double StartTime;

		public double EndTime;

		/// <summary>
		/// Set once the projectile reaches EndTime; UpdateEntity skips it afterwards.
		/// </summary>
		public bool Destroyed;
	}
}
