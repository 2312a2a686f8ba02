/*
 * Drives the on-screen side of one ground-battle unit. Init readies a pooled instance for an
 * opponent and troop config; Approach, Attack and Hit then start coroutines, timed on the battle
 * viewer's clock, that move the unit, trigger its attack animation and play its hit. Animation
 * events only set flags. LateUpdate reads them to spawn impacts on the units in VisualVictims,
 * wounding them, or at a random miss spot, and to post audio. A hit stops the unit's coroutines,
 * raises OnUnitHit and unregisters the unit; when the death animation ends, the object returns to
 * the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.GroundBattle;
using UnityEngine;

public class GroundBattleUnit : MonoBehaviour
{
	#region Public events

	/// <summary>
	/// Raised from LateUpdate the first time an impact is spawned after Init or InitRound, so at
	/// most once per round.
	/// </summary>
	public event EventHandler OnUnitFirstFire;

	/// <summary>
	/// Raised by Wound, only on the first wound after Init.
	/// </summary>
	public event EventHandler OnUnitWounded;

	/// <summary>
	/// Raised by DoHit after IsHit is set and before the unit is unregistered from the viewer.
	/// </summary>
	public event EventHandler OnUnitHit;

	#endregion

	#region Visual serialized fields

	[Header("Approach")]
	[SerializeField, Range(0.0f, 1.0f)] private float approachDelayMax;

	[SerializeField, Range(0.0f, 1.0f)] private float approachDelayMin;

	[SerializeField, Range(0.0f, 1.0f)] private float approachEarlyEndMax;

	[SerializeField, Range(0.0f, 1.0f)] private float approachEarlyEndMin;

	[SerializeField, Range(0.0f, 1.0f)] private float attackDelayMax;

	[Header("Attack")]
	[SerializeField, Range(0.0f, 1.0f)] private float attackDelayMin;

	[SerializeField, Range(0.0f, 1.0f)] private float attackEarlyEndMax;

	[SerializeField, Range(0.0f, 1.0f)] private float attackEarlyEndMin;
    
	/// <summary>
	/// These are not fractions. A random value between min and max is drawn in each Init and
	/// multiplied by the viewer's time scale before it goes to the animator.
	/// </summary>
	[SerializeField] private float attackSpeedModifierMax;

	[SerializeField] private float attackSpeedModifierMin;

	[Header("Hit")]
	[SerializeField, Range(0.0f, 1.0f)] private float hitDelayMin;

	[SerializeField, Range(0.0f, 1.0f)] private float hitDelayMax;

	[SerializeField]
	private float idleSpeedModifierMax;
    
    [Header("Idle")] 
    [SerializeField] private float idleSpeedModifierMin;

	[SerializeField]
	private Transform impactSlot;

	[SerializeField] private Light muzzleFlashLight;

	[Header("Visual")]
	[SerializeField]
	private SpriteRenderer[] unitColorSpriteRenderers;

	[SerializeField]
	private SpriteRenderer[] socleColorSpriteRenderers;

	[SerializeField]
	private Transform[] positionnedTfms;

	[SerializeField]
	private LineRenderer altitudeLine;

	[SerializeField]
	private float altitudeLineStartAlpha;

	[SerializeField]
	private float altitudeLineEndAlpha;

	[SerializeField]
	private Transform socle;

	[SerializeField]
	private Transform[] xFlippedTfms;

	[SerializeField]
	private Animator animator;

	#endregion

	#region Public properties

	public GroundBattleUnitConfig Config { get; private set; }

	public bool IsHit { get; private set; }

	public bool IsWounded { get; private set; }

	public GroundBattleOpponent Opponent { get; private set; }

	public GroundBattleTroopType TroopType { get { return this.Config.TroopType; } }

	/// <summary>
	/// Returns the live list, not a copy, so callers fill it directly. It is cleared in Init and
	/// InitRound and read by DoInstantiateImpact.
	/// </summary>
	public List<GroundBattleUnit> VisualVictims
	{
		get
		{
			return this.victims;
		}
	}

	/// <summary>
	/// Assigned from outside this class; cleared in Init and InitRound.
	/// </summary>
	public GroundBattleUnit VisualKiller { get; set; }

	public Transform Tfm { get; private set; }

	/// <summary>
	/// Becomes true as soon as HitCoroutine starts, while IsHit only becomes true later, in DoHit.
	/// </summary>
	public bool WillBeHit { get; private set; }

	#endregion

	#region Private members

	/// <summary>
	/// Shared by all units and incremented on each Init, so names built there get distinct suffixes
	/// even when pool objects are reused.
	/// </summary>
	private static int nextUnitIndex = 1;

	private Vector3 attackMove;
	
	private Vector3 previousPosition;

	private AudioEmitter audioEmitter;

	/// <summary>
	/// Set by an animation event and consumed in LateUpdate, which then spawns the impact.
	/// </summary>
	private bool instantiateImpact;

	private AudioMaterial audioMaterialToPlay;

	private List<GroundBattleUnit> victims = new List<GroundBattleUnit> ();

	private IGameObjectPoolService cachedGameObjectPoolManager;

	private IAudioService cachedAudioManager;

	/// <summary>
	/// Guards OnUnitFirstFire; reset in Init and InitRound.
	/// </summary>
	private bool hasAttacked;

	/// <summary>
	/// Random per-unit factors are kept so that OnTimeScaleChanged can reapply them with a new time
	/// scale.
	/// </summary>
	private float idleAnimSpeedModifier;
	private float attackAnimSpeedModifier;

	/// <summary>
	/// Looked up from Services on first use and cached; AudioManager below works the same way.
	/// </summary>
	private IGameObjectPoolService GameObjectPoolManager
	{
		get
		{
			if (this.cachedGameObjectPoolManager == null)
			{
				this.cachedGameObjectPoolManager = Services.GetService<IGameObjectPoolService> ();
			}
			return this.cachedGameObjectPoolManager;
		}
	}

	private IAudioService AudioManager
	{
		get
		{
			if (this.cachedAudioManager == null)
			{
				this.cachedAudioManager = Services.GetService<IAudioService> ();
			}
			return this.cachedAudioManager;
		}
	}

	#endregion

	public void Approach (float approachDelay, float approachDuration)
	{
		this.StartCoroutine (this.ApproachCoroutine (approachDelay, approachDuration));
	}

	public void Attack (float attackDelay, float attackDuration)
	{
		this.StartCoroutine (this.AttackCoroutine (attackDelay, attackDuration));
	}
	
	/// <summary>
	/// Coroutines cannot be started on an inactive object, so an inactive unit ignores the call.
	/// With the default duration of zero, the hit delay is zero.
	/// </summary>
	public void Hit (float hitPhaseDuration = 0.0f)
	{
		if (!this.gameObject.activeInHierarchy)
		{
			return;
		}
		this.StartCoroutine (this.HitCoroutine (hitPhaseDuration));
	}

	/// <summary>
	/// Only the first call after Init has any effect: it starts the colour flash and raises
	/// OnUnitWounded.
	/// </summary>
	public void Wound ()
	{
		if (!this.IsWounded)
		{
			this.IsWounded = true;
			this.StartCoroutine(this.FlashCoroutine());
			if (this.OnUnitWounded != null)
			{
				this.OnUnitWounded(this, new EventArgs());
			}
		}
	}

	/// <summary>
	/// Resets every per-use field because units are reused from the object pool. Tfm must already
	/// be set, which Awake does.
	/// </summary>
	public void Init (GroundBattleOpponent opponent, GroundBattleUnitConfig config, Vector3 attackMove)
	{
		this.Opponent = opponent;
		this.Config = config;
		this.IsHit = false;
		this.WillBeHit = false;
		this.IsWounded = false;
		this.VisualVictims.Clear ();
		this.VisualKiller = null;
		this.hasAttacked = false;
		this.attackMove = attackMove;
		this.previousPosition = this.Tfm.position;
		// A missing resource logs a warning. In either case, a resource that is not an
		// AnimatorOverrideController leaves the animator with no controller, so the parameter
		// setup at the end of Init is skipped.
		if (!string.IsNullOrEmpty(this.Config.AnimatorOverrideControllerPath))
		{
			UnityEngine.Object resource = Resources.Load(this.Config.AnimatorOverrideControllerPath);
			if(resource == null)
			{
				Data.LogWarning("[GroundBattle] GroundBattleUnitConfig {0}, references AnimatorOverrideController {1}, which does not exist !",
				this.Config.Name, this.Config.AnimatorOverrideControllerPath);
			}
			AnimatorOverrideController animOverride = resource as AnimatorOverrideController;
			this.animator.runtimeAnimatorController = animOverride;
		}

		for (int i = 0; i < this.positionnedTfms.Length; i++)
		{
			Transform tfm = this.positionnedTfms[i];
			tfm.localPosition = this.Config.VisualYPositionOffset * Vector3.up;
		}

		// A socle size of zero or less hides the socle, and with it the altitude line.
		bool socleEnable = this.Config.SocleSize > 0.0f;
		this.socle.gameObject.SetActive(socleEnable);
		if (socleEnable)
		{
			this.socle.localScale = this.Config.SocleSize * Vector3.one;
		}
		bool altitudeLineEnable = socleEnable && this.Config.VisualYPositionOffset > 0.0f;
		this.altitudeLine.gameObject.SetActive(altitudeLineEnable);
		if (altitudeLineEnable)
		{
			this.altitudeLine.SetPosition(1, this.Config.VisualYPositionOffset * Vector3.up);
		}
		for (int i = 0; i < this.xFlippedTfms.Length; i++)
		{
			Transform tfm = this.xFlippedTfms[i];
			if (opponent != GroundBattleViewer.Instance.LocalOpponent)
			{
				tfm.localScale = new Vector3 (-1.0f, 1.0f, 1.0f);
			}
			else
			{
				tfm.localScale = Vector3.one;
			}
		}
		
		GroundBattleViewer.Instance.RegisterUnit (this);
		
		// Name format: opponent, underscore, affinity and troop type joined together, then '#' and
		// the shared counter.
		this.name = string.Format ("{0}_{1}{2}#{3}", this.Opponent, this.Config.Affinity, this.Config.TroopType.ToString (), GroundBattleUnit.nextUnitIndex++);
		
		Color opponentColor = GroundBattleViewer.Instance.GetOpponentUnitColor (this.Opponent);
		Color opponentSocleColor = GroundBattleViewer.Instance.GetOpponentSocleColor (this.Opponent);
		for (int i = 0; i < this.unitColorSpriteRenderers.Length; i++)
		{
			SpriteRenderer sr = this.unitColorSpriteRenderers [i];
			sr.color = opponentColor;
		}
		for (int i = 0; i < this.socleColorSpriteRenderers.Length; i++)
		{
			SpriteRenderer sr = this.socleColorSpriteRenderers [i];
			sr.color = opponentSocleColor;
		}
		this.muzzleFlashLight.color = opponentColor;
		// The altitude line keeps the opponent colour's RGB and fades from the start alpha to the
		// end alpha.
		Color altitudeStartColor = new Color (opponentColor.r, opponentColor.g, opponentColor.b, this.altitudeLineStartAlpha);
		Color altitudeEndColor = new Color (opponentColor.r, opponentColor.g, opponentColor.b, this.altitudeLineEndAlpha);
		this.altitudeLine.SetColors (altitudeStartColor, altitudeEndColor);
		if (this.animator.runtimeAnimatorController)
		{
			this.idleAnimSpeedModifier = UnityEngine.Random.Range(this.idleSpeedModifierMin, this.idleSpeedModifierMax);
			this.attackAnimSpeedModifier = UnityEngine.Random.Range(this.attackSpeedModifierMin, this.attackSpeedModifierMax);

			this.animator.SetFloat ("IdleSpeedModifier", this.idleAnimSpeedModifier * GroundBattleViewer.Instance.TimeScale);
			this.animator.SetFloat ("AttackSpeedModifier", this.attackAnimSpeedModifier * GroundBattleViewer.Instance.TimeScale);
			this.animator.SetBool ("HasAttackRecoveryAnim", this.Config.HasAttackRecoveryAnim);
			this.animator.SetBool ("WillBeHit", false);
		}
	}
	
	public override string ToString ()
	{
		return this.name;
	}

	public void OnInstantiateImpactAnimEvent ()
	{
		this.instantiateImpact = true;
	}

	/// <summary>
	/// Stored here and posted in LateUpdate.
	/// </summary>
	public void OnPlayAudioMaterialAnimEvent (AudioMaterial audioMaterial)
	{
		this.audioMaterialToPlay = audioMaterial;
	}
	
	/// <summary>
	/// If DoHit has not run yet, it runs here first, so OnUnitHit is raised and the unit is
	/// unregistered before the object is recycled.
	/// </summary>
	public void OnDeathAnimEnd ()
	{
		if(!this.IsHit)
		{
			this.DoHit();
		}
		this.GameObjectPoolManager.Recycle(this.gameObject);
	}

	/// <summary>
	/// Stops every coroutine and unregisters the unit without raising OnUnitHit or recycling the
	/// object.
	/// </summary>
	public void ForceExit()
	{
		this.StopAllCoroutines();
		GroundBattleViewer.Instance.UnregisterUnit(this);
	}

	/// <summary>
	/// Reapplies the random speed factors drawn in Init, scaled by the viewer's current time scale.
	/// </summary>
	public void OnTimeScaleChanged ()
	{
		this.animator.SetFloat("IdleSpeedModifier", this.idleAnimSpeedModifier * GroundBattleViewer.Instance.TimeScale);
		this.animator.SetFloat("AttackSpeedModifier", this.attackAnimSpeedModifier * GroundBattleViewer.Instance.TimeScale);
	}

	/// <summary>
	/// The round index is not read; only the per-round attack state is reset.
	/// </summary>
	public void InitRound (int roundIndex)
	{
		this.VisualVictims.Clear ();
		this.VisualKiller = null;
		this.hasAttacked = false;
	}

	#region Private coroutines

	private IEnumerator FlashCoroutine()
	{
		Color baseUnitColor = GroundBattleViewer.Instance.GetOpponentUnitColor (this.Opponent);
		Color baseSocleColor = GroundBattleViewer.Instance.GetOpponentSocleColor (this.Opponent);
		
		Color flashUnitColor = GroundBattleViewer.Instance.FlashUnitColor;
		Color flashSocleColor = GroundBattleViewer.Instance.FlashSocleColor;
		
		Color woundedUnitColor = GroundBattleViewer.Instance.WoundedUnitColor;
		Color woundedSocleColor = GroundBattleViewer.Instance.WoundedSocleColor;
		
		float startTime = GroundBattleViewer.Instance.CurrentTime;
		float endTime = startTime + GroundBattleViewer.Instance.FlashDuration;

		float flashTime = startTime + GroundBattleViewer.Instance.FlashDuration / 2.0f;
		while(GroundBattleViewer.Instance.CurrentTime < endTime)
		{
			yield return null;
			
			// Progress is measured on the viewer's clock and reshaped by the viewer's flash curve.
			float t = (GroundBattleViewer.Instance.CurrentTime - startTime) / (endTime - startTime);
			t = GroundBattleViewer.Instance.FlashAnimationCurve.Evaluate(t);
			
			Color startUnitColor;
			Color startSocleColor;

			Color endUnitColor;
			Color endSocleColor;
			// The curved progress is split into two halves, each rescaled to 0..1. At t = 0.25 the
			// colour is halfway from base to flash; at t = 0.75 it is halfway from flash to
			// wounded.
			if (t < 0.5)
			{
				startUnitColor = baseUnitColor;
				startSocleColor = baseSocleColor;

				endUnitColor = flashUnitColor;
				endSocleColor = flashSocleColor;

				t = t * 2.0f;
			}
			else
			{
				startUnitColor = flashUnitColor;
				startSocleColor = flashSocleColor;

				endUnitColor = woundedUnitColor;
				endSocleColor = woundedSocleColor;

				t = (t - 0.5f) * 2.0f;
			}
			
			Color currentUnitColor = Color.Lerp(startUnitColor, endUnitColor, t);
			Color currentSocleColor = Color.Lerp(startSocleColor, endSocleColor, t);

			for (int i = 0; i < this.unitColorSpriteRenderers.Length; i++)
			{
				SpriteRenderer sr = this.unitColorSpriteRenderers [i];
				sr.color = currentUnitColor;
			}
			for (int i = 0; i < this.socleColorSpriteRenderers.Length; i++)
			{
				SpriteRenderer sr = this.socleColorSpriteRenderers [i];
				sr.color = currentSocleColor;
			}
		}
		// After the loop, the wounded colours are set exactly, since the last frame's progress may
		// stop short of 1.
		for (int i = 0; i < this.unitColorSpriteRenderers.Length; i++)
		{
			SpriteRenderer sr = this.unitColorSpriteRenderers [i];
			sr.color = woundedUnitColor;
		}
		for (int i = 0; i < this.socleColorSpriteRenderers.Length; i++)
		{
			SpriteRenderer sr = this.socleColorSpriteRenderers [i];
			sr.color = woundedSocleColor;
		}
	}
	
	#endregion

	/// <summary>
	/// Does nothing without an impact prefab path, and logs a warning and returns if the prefab
	/// cannot be loaded.
	/// </summary>
	private void DoInstantiateImpact()
	{
		if (string.IsNullOrEmpty (this.Config.ImpactPrefabPath))
		{
			return;
		}
		GameObject impactPrefab = Resources.Load (this.Config.ImpactPrefabPath) as GameObject;
		if(impactPrefab == null && !string.IsNullOrEmpty(this.Config.ImpactPrefabPath))
		{
			View.LogWarning ("[GroundBattle] could not load prefab at {0}", this.Config.ImpactPrefabPath);
			return;
		}
		Vector3 offset = this.impactSlot.position - this.transform.position;
		// With victims, each one is wounded and gets its own impact at its position plus the slot
		// offset.
		if (this.VisualVictims.Count > 0)
		{
			for (int i = 0; i < this.VisualVictims.Count; i++)
			{
				GroundBattleUnit victim = this.VisualVictims[i];
				victim.Wound ();
				GameObject impactInstance = this.GameObjectPoolManager.Instantiate (impactPrefab, victim.transform.position + offset, Quaternion.identity, GroundBattleViewer.Instance.VFXContainer, true);
				GroundBattleVFX impactVFX = impactInstance.GetComponent<GroundBattleVFX> ();
				impactVFX.Init (GroundBattleViewer.Instance.GroundBattleRenderer, this.Opponent);
			}
		}
		else
		{
			// A miss lands at a random x between the viewer config's bounds, negated for the
			// non-local opponent; y and z come from this unit, and the slot offset is added.
			// Example: a range of 3..5 drawing 4 gives x = 4 locally and -4 for the other side.
			GroundBattleViewerConfig config = GroundBattleViewer.Instance.ViewerConfig;
			Vector3 missPosition = this.transform.position;
			missPosition.x = UnityEngine.Random.Range(config.MissedImpactXMin, config.MissedImpactXmax);
			if (this.Opponent != GroundBattleViewer.Instance.LocalOpponent)
			{
				missPosition.x *= -1.0f;
			}
			GameObject impactInstance = this.GameObjectPoolManager.Instantiate (impactPrefab, missPosition + this.impactSlot.position - this.transform.position, Quaternion.identity, GroundBattleViewer.Instance.VFXContainer, true);
			GroundBattleVFX impactVFX = impactInstance.GetComponent<GroundBattleVFX> ();
			impactVFX.Init (GroundBattleViewer.Instance.GroundBattleRenderer, this.Opponent);
		}
	}

	/// <summary>
	/// Skips silently when there is no material or no AudioEmitter on the object.
	/// </summary>
	private void DoPlayAudioMaterial(AudioMaterial audioMaterial)
	{
		if (audioMaterial == null || this.audioEmitter == null)
		{
			return;
		}
		this.AudioManager.PostEvent (audioMaterial, this.audioEmitter.AudioEntityGUID);
	}

	#region Private coroutines

	/// <summary>
	/// Example: approachDelay 2 and approachDuration 4, with a delay fraction of 0.25 and an
	/// early-end fraction of 0.75, give a start at 2 + 1 = 3 and an end at 2 + 3 = 5. The move
	/// therefore lasts 2 seconds of viewer time.
	/// </summary>
	private IEnumerator ApproachCoroutine (float approachDelay, float approachDuration)
	{
		float approachTotalDelay = approachDelay + UnityEngine.Random.Range (this.approachDelayMin, this.approachDelayMax) * approachDuration;
		yield return new WaitForGroundBattleViewerSeconds (approachTotalDelay);

		Vector3 spawnPosition = this.Tfm.position;
		Vector3 attackPosition = spawnPosition + this.attackMove;
		// Because spawnPosition is the current position, this tests the length of attackMove:
		// below 0.1 units, there is no move.
		if ((attackPosition - this.Tfm.position).sqrMagnitude < 0.01f)
		{
			Cyrotor.Diagnostics.Log ("No approach needed");
			yield break;
		}

		float approachEarlyEnd = approachDelay + UnityEngine.Random.Range (this.approachEarlyEndMin, this.approachEarlyEndMax) * approachDuration;
		float realApproachDuration = approachEarlyEnd - approachTotalDelay;
		// If the early end is not after the delay, realApproachDuration is zero or negative and
		// the loop body never runs.
		float approachEndTime = GroundBattleViewer.Instance.CurrentTime + realApproachDuration;
		// A hit ends the move; DoHit also stops this coroutine.
		while (GroundBattleViewer.Instance.CurrentTime < approachEndTime && !this.IsHit) 
		{
			// Progress is 1 minus the remaining fraction, so it rises from 0 toward 1 as
			// CurrentTime nears the end time.
			this.Tfm.position = Vector3.Lerp (spawnPosition, attackPosition, 1.0f - (approachEndTime - GroundBattleViewer.Instance.CurrentTime) / realApproachDuration);
			yield return null;
		}
	}

	/// <summary>
	/// Uses the same timing as ApproachCoroutine with the attack fields: the Attack trigger fires
	/// after the random delay, then the coroutine waits until the drawn early end.
	/// </summary>
	private IEnumerator AttackCoroutine (float attackDelay, float attackDuration)
	{
		float attackTotalDelay = attackDelay + UnityEngine.Random.Range (this.attackDelayMin, this.attackDelayMax) * attackDuration;
		yield return new WaitForGroundBattleViewerSeconds (attackTotalDelay);

		float attackEarlyEnd = attackDelay + UnityEngine.Random.Range(this.attackEarlyEndMin, this.attackEarlyEndMax) * attackDuration;
		float realAttackDuration = attackEarlyEnd - attackTotalDelay;
		
		this.animator.SetTrigger("Attack");
		
		yield return new WaitForGroundBattleViewerSeconds (realAttackDuration);
	}

	#endregion

	/// <summary>
	/// Tfm must be set here before Init, which reads its position.
	/// </summary>
	private void Awake ()
	{
		this.Tfm = GetComponent<Transform>();
		this.audioEmitter = GetComponent<AudioEmitter>();
	}

	/// <summary>
	/// Stops every coroutine on this unit, including approach, attack and any running flash. It
	/// then raises OnUnitHit and unregisters the unit from the viewer.
	/// </summary>
	private void DoHit()
	{
		this.IsHit = true;
		this.animator.SetTrigger("Hit");
		this.socle.gameObject.SetActive (false);
		this.altitudeLine.gameObject.SetActive (false);
		this.StopAllCoroutines ();
		if (this.OnUnitHit != null)
		{
			this.OnUnitHit (this, new EventArgs ());
		}
		GroundBattleViewer.Instance.UnregisterUnit (this);
	}
	
	#region Private coroutines
	
	/// <summary>
	/// WillBeHit reaches the animator at once; DoHit follows after a random fraction of
	/// hitPhaseDuration.
	/// </summary>
	private IEnumerator HitCoroutine (float hitPhaseDuration)
	{
		this.WillBeHit = true;
		this.animator.SetBool("WillBeHit", true);
		float hitDelay = UnityEngine.Random.Range (this.hitDelayMin, this.hitDelayMax) * hitPhaseDuration;
		yield return new WaitForGroundBattleViewerSeconds (hitDelay);

		this.DoHit();
	}
	
	#endregion
	
	/// <summary>
	/// Flags set by animation events are handled here, after the frame's animation update.
	/// </summary>
	private void LateUpdate ()
	{
		if (this.animator.isInitialized)
		{
			// MoveSpeed is the distance moved since the previous LateUpdate, so it is per frame,
			// not per second.
			this.animator.SetFloat ("MoveSpeed", (this.Tfm.position - this.previousPosition).magnitude);
		}
		this.previousPosition = this.Tfm.position;
		
		if (this.instantiateImpact)
		{
			this.DoInstantiateImpact ();
			this.instantiateImpact = false;

			if (!this.hasAttacked)
			{
				this.hasAttacked = true;
				if (this.OnUnitFirstFire != null)
				{
					this.OnUnitFirstFire(this, new EventArgs());
				}
			}

		}
		if (this.audioMaterialToPlay != null)
		{
			this.DoPlayAudioMaterial (this.audioMaterialToPlay);
			this.audioMaterialToPlay = null;
		}
	}
}
