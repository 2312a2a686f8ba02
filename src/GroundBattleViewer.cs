/*
 * Plays back a ground battle report as an animated scene of units. PrepareBattle stores the
 * report, picks a formation for each side and spawns a scaled-down number of units into formation
 * slots. RunBattle then starts a coroutine that plays the bombardment, then one round after
 * another, and finally exits. Each round goes through PrepareRound (split report deaths among
 * shooter troop types and bind each doomed unit to a killer), then RunRound (schedule approach and
 * attack animations and sounds), then DamagePhase (wound the bound victims). Shared state such as
 * the unit indexes, visualCasualtyCount and currentRoundDamageData links these steps, so
 * PrepareBattle must run before RunBattle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.GroundBattle;
using AnimationCurve = UnityEngine.AnimationCurve;
using UnityEngine;
using Cyrotor.Unity.Gui;

public class GroundBattleViewer : MonoBehaviour
{
	#region Events

	/// <summary>
	/// Raised once per round, when the first unit is hit after RunRound clears
	/// roundFirstUnitWasHit.
	/// </summary>
	public event EventHandler OnRoundFirstUnitHit;
	/// <summary>
	/// Forwarded from a unit's OnUnitFirstFire, after that unit has been counted as having fired
	/// this round.
	/// </summary>
	public event EventHandler OnUnitAttack;
	/// <summary>
	/// Raised by SetCurrentPhase only when the phase really changes.
	/// </summary>
	public event EventHandler OnPhaseChanged;
	public event EventHandler<GroundBattleViewerExitedEventArgs> OnExited;

	#endregion

	#region Nested Types

	/// <summary>
	/// Per-round tables built by ComputeDamageData and read by GetAliveReportUnitCount. The first
	/// index of each table is a side and the others are troop type indexes.
	/// </summary>
	private class RoundDamageData
	{
		#region Fields

		/// <summary>
		/// Report deaths indexed [inflicting side, shooter troop type, victim troop type], scaled
		/// so that, for each victim type, the values add up to that type's report death count for
		/// the round.
		/// </summary>
		public float[,,] reportKillsCount = new float[
			GroundBattle.OpponentCount, 
			GroundBattle.TroopTypeCount, 
			GroundBattle.TroopTypeCount
		];

		/// <summary>
		/// Number of spawned units for each side and troop type at the start of the round. A zero
		/// here tells GetAliveReportUnitCount to skip that shooter type.
		/// </summary>
		public float[,] visualUnitInitialCount = new float[
			GroundBattle.OpponentCount,
			GroundBattle.TroopTypeCount
		];

		/// <summary>
		/// Incremented by GroundBattleUnit_OnUnitFirstFire, so during the round it grows from zero
		/// towards visualUnitInitialCount.
		/// </summary>
		public float[,] visualUnitHavingFiredCount = new float[
			GroundBattle.OpponentCount,
			GroundBattle.TroopTypeCount
		];

		#endregion
	}

	/// <summary>
	/// Listed in timeline order. GetAliveReportUnitCount groups these values to choose which report
	/// counts it shows.
	/// </summary>
	public enum PhaseType
	{
		NotInitalized,
		ReadyToStart,
		SpawnPhase,
		BombardmentPhase,
		BombardmentToAttackPhase,
		AttackPhase,
		EndPhase,
	}

	#endregion

	#region Fields

	[UnityEngine.SerializeField]
	private GroundBattleViewerTester viewerLauncher;

	// Shared collection to avoid multiple reallocations
	private List<GroundBattleUnit> damagePhaseUnits;
	/// <summary>
	/// Scratch list that GetUnits refills and GetHitUnits then empties, one unit at a time, while
	/// it picks targets.
	/// </summary>
	private List<GroundBattleUnit> hitUnitsPool;
	/// <summary>
	/// Fetched lazily from Services on the first PlayAudioMaterial call, and fetched again while it
	/// stays null.
	/// </summary>
	private IAudioService audioManager;
	private PhaseType currentPhase;

	#region Visuals

	[SerializeField, Header("Spawn")] private AudioMaterial spawnAudioMaterial;

	[SerializeField, Header("Approach")] private AudioMaterial approachStartAudioMaterial;
	[SerializeField] private AudioMaterial approachEndAudioMaterial;

	// Bombardment
	[SerializeField, Header("Bombardment (synched with first approach)")] private GameObject bombardmentExplosionPrefab;
	[SerializeField] private GameObject bombardmentTargetPrefab;

	[SerializeField, Header("Attack")] private AudioMaterial attackStartAudioMaterial;
	[SerializeField] private AudioMaterial attackEndAudioMaterial;

	// Rounds
	[SerializeField, Header("Rounds")] private AudioMaterial roundAudioMaterial;

	[SerializeField, Header("Units")] private GameObject unitPrefab;
	[SerializeField] private Transform unitContainer;
	[SerializeField] private RuntimeAnimatorController unitDefaultAnimController;

	[SerializeField, Header("Arena")] private Transform vfxContainer;

	[SerializeField, Header("Misc")] private AudioMaterial exitAudioMaterial;

	#endregion

	#region Colors

	[SerializeField, Header("Colors")] private Color attackerUnitColor;
	[SerializeField] private Color defenderUnitColor;
	[SerializeField] private Color woundedUnitColor;

	[SerializeField] private Color flashUnitColor;

	[SerializeField] private Color attackerSocleColor;
	[SerializeField] private Color defenderSocleColor;
	[SerializeField] private Color woundedSocleColor;
	[SerializeField] private Color flashSocleColor;

	[SerializeField] private float flashDuration;
	[SerializeField] private AnimationCurve flashAnimationCurve;
	#endregion

	#region Battle Units

	// Backreferences to all units for global update of scale, speed, etc
	List<GroundBattleUnit> units = new List<GroundBattleUnit>();
	/// <summary>
	/// Units keyed by (int)GroundBattleOpponent. RegisterUnit and UnregisterUnit keep it in step
	/// with units.
	/// </summary>
	Dictionary<int, List<GroundBattleUnit>> unitsByOpponent = new Dictionary<int, List<GroundBattleUnit>>();
	/// <summary>
	/// Units keyed by side index, then by troop type index taken from unit.Config.TroopType.
	/// HasUnits, GetUnits and AssignVictims read it.
	/// </summary>
	Dictionary<int, Dictionary<int, List<GroundBattleUnit>>> indexedUnits = new Dictionary<int, Dictionary<int, List<GroundBattleUnit>>>();

	#endregion

	/// <summary>
	/// Enum.GetValues returns the values sorted by underlying value, so an array position doubles
	/// as the cast index used elsewhere, e.g. (int)opponent.
	/// </summary>
	private GroundBattleOpponent[] opponents = Enum.GetValues(typeof(GroundBattleOpponent)) as GroundBattleOpponent[];
	private GroundBattleTroopType[] troopTypes = Enum.GetValues(typeof(GroundBattleTroopType)) as GroundBattleTroopType[];
	/// <summary>
	/// Strategy names for each side: index 0 is the attacker and 1 the defender. PrepareBattle
	/// fills them and uses them as formation database keys.
	/// </summary>
	private StaticString[] strategies = new StaticString[GroundBattle.OpponentCount];
	private GroundBattleFormationDefinition[] formations = new GroundBattleFormationDefinition[GroundBattle.OpponentCount];

	// Ratios
	[SerializeField, Header("Formations")] private string defaultFormationName;
	[SerializeField] private float infantryUnitCountRatio;
	[SerializeField] private float tankUnitCountRatio;
	[SerializeField] private float planeUnitCountRatio;
	/// <summary>
	/// Visual units wanted per report unit, indexed by troop type position. PrepareBattle fills it
	/// from the three serialized ratios.
	/// </summary>
	float[] reportToVisualRatios_Wanted = new float[GroundBattle.TroopTypeCount];
	/// <summary>
	/// Ratio actually used after SpawnPhase rounds the count up. For example, 7 report units at 0.2
	/// wanted give ceil(1.4) = 2 units, so the ratio is 2/7 ≈ 0.286. Casualty conversion uses this
	/// value so that every report unit maps onto the units that really exist.
	/// </summary>
	float[,] reportToVisualRatios_Actual = new float[GroundBattle.OpponentCount, GroundBattle.TroopTypeCount];

	private GroundBattleBattleReport battleReport;
	private List<GroundBattleUnit> getAliveUnitCountUnits;
	private GroundBattleTerrainRenderer groundBattleRenderer;
	private Cyrotor.Unity.Framework.IDatabase<GroundBattleUnitConfig> cachedUnitConfigDatabase;
	private Cyrotor.Unity.Framework.IDatabase<GroundBattleFormationDefinition> cachedFormationDatabase;
	private GroundBattleViewerConfig cachedViewerConfig;

	private RoundDamageData currentRoundDamageData;
	private bool roundFirstUnitWasHit;
	/// <summary>
	/// Round whose report counts GetAliveReportUnitCount reads. The coroutine updates it before it
	/// checks whether the round is played.
	/// </summary>
	private int currentRoundIndex;

	/// <summary>
	/// Running fractional total of visual deaths for each side and troop type. Bombardment and
	/// rounds both add to it, and only the change in its integer part turns into unit deaths, so
	/// fractions carry over. For example, at ratio 0.3, 5 deaths give 1.5 (1 unit); 5 more give
	/// 3.0, so 3 − 1 = 2 more units.
	/// </summary>
	private float[,] visualCasualtyCount = new float[GroundBattle.OpponentCount, GroundBattle.TroopTypeCount];

	[SerializeField, Range(0.125f, 4f)] 
	private float timeScale = 1f;
	/// <summary>
	/// Last value Update saw, used to detect edits to timeScale, for example through the inspector
	/// or the TimeScale setter.
	/// </summary>
	private float oldTimeScale;

	#endregion

	#region Constructors

	/// <summary>
	/// Publishes this object as the static Instance as soon as it is constructed, and seeds
	/// oldTimeScale so that Update does not report a change on its first frame.
	/// </summary>
	public GroundBattleViewer()
	{
		Instance = this;
		oldTimeScale = this.timeScale;
	}

	#endregion

	#region Phase Progression

	/// <summary>
	/// Starts the approach animation on every unit of the given side and troop type. The delay is
	/// relative to the moment of the call, and a troop type with no units just matches nothing.
	/// </summary>
	public void ApproachPhase(GroundBattleOpponent opponent, GroundBattleTroopType troopType, float approachDelay, float approachDuration)
	{
		Diagnostics.Log("{0}: ApproachPhase {1} {2}", Time.time, opponent, troopType);

		for (int i = 0; i < units.Count; i++)
		{
			GroundBattleUnit unit = units[i];
			if (unit.Opponent == opponent &&
				unit.TroopType == troopType)
			{
				unit.Approach(approachDelay, approachDuration); 
			}
		}
	}

	// Populates battlefield with units matching troop type distribution.
	public void SpawnPhase()
	{
		// Phase is set before spawning, so GetAliveReportUnitCount still returns the report's
		// initial counts while units appear.
		SetCurrentPhase(PhaseType.SpawnPhase);

		// Random positions generation has to follow a deterministic path so that the same spawnPhase data yield the same distribution
		UnityEngine.Random.InitState(battleReport.GetHashCode());

		// Units are spawned by zones sorted by troop types and opponent
		Dictionary<GroundBattleTroopType, List<GroundBattleFormationDefinition.ZoneDefinition>> troopTypeFormationZones = new Dictionary<GroundBattleTroopType, List<GroundBattleFormationDefinition.ZoneDefinition>>();
		// For each side, the loop groups its formation zones by troop type, then for each troop
		// type converts the report count into a spawn count and shares it out among affinities.
		// Each unit is placed into the zones in turn.
		for (int opponentIdx = 0; opponentIdx < opponents.Length; opponentIdx++)
		{
			GroundBattleOpponent opponent = opponents[opponentIdx];

			// Get opponent affinity counts
			var affinityCounts = (opponent == GroundBattleOpponent.Attacker) ? battleReport.AttackerPopulations : battleReport.DefenderPopulations;
				
			// Get opponent formation
			var formation = formations[opponentIdx];
			Game.AssertNotNull(formation);
				
			// Put formation zones in a local sorted structure
			troopTypeFormationZones.Clear();
			for (int zoneIdx = 0; zoneIdx < formation.FormationZones.Length; zoneIdx++)
			{
				var zone = formation.FormationZones[zoneIdx];
				if (!troopTypeFormationZones.ContainsKey(zone.TroopType))
				{
					troopTypeFormationZones.Add(zone.TroopType, new List<GroundBattleFormationDefinition.ZoneDefinition>());
				}
				troopTypeFormationZones[zone.TroopType].Add(zone);
			}

			for (int troopTypeIdx = 0; troopTypeIdx < troopTypes.Length; troopTypeIdx++)
			{
				GroundBattleTroopType troopType = troopTypes[troopTypeIdx];

				// Get initial total count for this troop type and deduce the spawn count
				var troopTypeInitCount = battleReport.OpponentTroopTypeInitCounts[opponentIdx].Array[troopTypeIdx];
				// Rounds up, so any non-zero report count yields at least one unit when the wanted
				// ratio is positive.
				var troopTypeSpawnCount = (int)Mathf.CeilToInt(troopTypeInitCount * reportToVisualRatios_Wanted[troopTypeIdx]);
				if(troopTypeSpawnCount > 0)
				{
					// Records the real ratio so that later casualty conversions add up to exactly
					// the units spawned.
					reportToVisualRatios_Actual[opponentIdx, troopTypeIdx] = troopTypeSpawnCount / (float)troopTypeInitCount;
				}
				else
				{
					reportToVisualRatios_Actual[opponentIdx, troopTypeIdx] = 0f;
				}

				// Get total affinity count for the current troop type (some affinities may not have this type, but their count is yet taken into account)
				var totalTroopTypeCount = 0;
				for (int affinityPopCountIdx = 0; affinityPopCountIdx < affinityCounts.Count; affinityPopCountIdx++)
				{
					GroundBattleBattleReportPopulationCount affinityPopCount = affinityCounts[affinityPopCountIdx];
					string affinity = affinityPopCount.Affinity;
					GroundBattleUnitConfig ubc = GetUnitConfig(troopType, affinity);
					if (ubc == null)
					{
						continue;
					}

					totalTroopTypeCount += Math.Max(1, (int)affinityPopCount.Count);
				}
					
				// Position units in formation
				if (formation.FormationZones != null
				    && troopTypeFormationZones.ContainsKey(troopType))
				{
					var zones = troopTypeFormationZones[troopType];
					int zoneCount = zones.Count;
					int[] zoneNewUnitIndexes = new int[zoneCount];
					int[] zoneSpawnableCounts = new int[zoneCount];
					for (int zoneIdx = 0; zoneIdx < zoneCount; zoneIdx++)
					{
						zoneNewUnitIndexes[zoneIdx] = 0;
						zoneSpawnableCounts[zoneIdx] = 0;
						// A zone without slots counts as full, so the placement loop skips it.
						if (zones[zoneIdx].Slots != null)
						{
							zoneSpawnableCounts[zoneIdx] = zones[zoneIdx].Slots.Length;
						}
					}
					bool hasFreeSpace = true;
					int currentZoneIdx = 0;

					// Caps the total: the last affinities get whatever the earlier rounded-up
					// shares left. For example, 5 units over counts 3 and 1 give ceil(3.75) = 4,
					// then min(1, ceil(1.25)) = 1.
					var troopTypeRemainingCount = troopTypeSpawnCount;
					for (int affinityPopCountIdx = 0; affinityPopCountIdx < affinityCounts.Count; affinityPopCountIdx++)
					{
						GroundBattleBattleReportPopulationCount affinityPopCount = affinityCounts[affinityPopCountIdx];

						var affinity = affinityPopCount.Affinity;
						GroundBattleUnitConfig ubc = GetUnitConfig(troopType, affinity);
						if (ubc == null)
						{
							continue;
						}

						float affinityUnitCountRatio = Math.Max(1, (int)affinityPopCount.Count) / (float)totalTroopTypeCount;
						// Local unit count
						var affinitySpawnCount = Mathf.CeilToInt(troopTypeSpawnCount * affinityUnitCountRatio);
						affinitySpawnCount = Mathf.Min(troopTypeRemainingCount, affinitySpawnCount);
						if (affinitySpawnCount > 0)
						{
							for (int j = 0; j < affinitySpawnCount; j++)
							{
								// The index resumes from where the previous unit left off, so
								// units are spread across zones in turn rather than filling one
								// zone first.
								int originalZoneIndex = currentZoneIdx;
								// Walks forward cyclically past full zones. Getting back to the
								// starting zone means every zone is full for this troop type.
								while (zoneNewUnitIndexes[currentZoneIdx] >= zoneSpawnableCounts[currentZoneIdx])
								{
									currentZoneIdx++;
									currentZoneIdx %= zoneCount;
									if (currentZoneIdx == originalZoneIndex)
									{
										hasFreeSpace = false;
										break;
									}
								}

								// The extra units of this affinity are dropped. Later affinities
								// hit the same full zones and stop at once, because hasFreeSpace
								// stays false for the rest of this troop type.
								if (!hasFreeSpace)
								{
									break;
								}
								
								// Slot coordinates are offsets from the zone's minimum corner.
								// SpawnUnit later mirrors x according to the side.
								Vector3 unitPosition = zones[currentZoneIdx].Slots[zoneNewUnitIndexes[currentZoneIdx]];
								unitPosition.x += zones[currentZoneIdx].MinimumX;
								unitPosition.z += zones[currentZoneIdx].MinimumZ;
								SpawnUnit(opponent, troopType, affinity, unitPosition, zones[currentZoneIdx].AttackMovement);

								zoneNewUnitIndexes[currentZoneIdx]++;
								// Moves on to the next zone after each placement, giving the
								// round-robin spread.
								currentZoneIdx++;
								currentZoneIdx %= zoneCount;
							}
							troopTypeRemainingCount -= affinitySpawnCount;
						}
					}
				}
			}
		}
	}

	#endregion

	#region Exit
	/// <summary>
	/// Exit the battle.
	/// </summary>
	public void Exit(bool instant = false)
	{
		// Also reached from Update when the player presses Escape or right-clicks, and at the end
		// of RunBattleCoroutine.
		Diagnostics.Log("{0}: Exit", Time.time);

		ClearBattlefield();

		// The screen is hidden only when a GUI service is registered, so the viewer can also run
		// without one.
		if (Services.GetService<IGuiService>() != null)
		{
			Gui.GuiService.HideWindow<GroundBattleScreen>(instant);
		}

		if (OnExited != null)
		{
			OnExited(this, new GroundBattleViewerExitedEventArgs());
		}
	}

	#endregion

	#region Audio

	public void PlayAudioMaterial(AudioMaterial audioMaterial)
	{
		// A null material means the sound is not configured, so nothing is played.
		if (audioMaterial == null)
		{
			return;
		}

		if (audioManager == null)
		{
			audioManager = Services.GetService<IAudioService>();
		}

		// If no audio service is registered, the call is silently ignored.
		if (audioManager != null)
		{
			audioManager.Post2DEvent(audioMaterial);
		}
	}

	#endregion

	#region Phases

	/// <summary>
	/// Same selection as ApproachPhase, with the shooting animation. RunAttackPhase gives it a
	/// delay that falls after the approach and the transition.
	/// </summary>
	private void AttackPhase(GroundBattleOpponent opponent, GroundBattleTroopType troopType, float attackDelay, float attackDuration)
	{
		for (int i = 0; i < units.Count; i++)
		{
			GroundBattleUnit unit = units[i];
			if (unit.Opponent == opponent &&
				unit.TroopType == troopType)
			{
				unit.Attack(attackDelay, attackDuration);
			}
		}
	}

	/// <summary>
	/// Turns report bombardment casualties for one side into visual deaths for each troop type,
	/// using the shared fractional accumulator. It then adds decorative strikes that are not tied
	/// to any unit.
	/// </summary>
	private void BombardmentPhase(GroundBattleOpponent opponent, GroundBattleBattleReportUnitCounts troopTypeBombardmentCasualties, float bombardmentDelay, float bombardmentDuration)
	{
		for (int troopTypeIdx = 0; troopTypeIdx < troopTypes.Length; troopTypeIdx++)
		{
			GroundBattleTroopType troopType = troopTypes[troopTypeIdx];

			var oldVisualCount = visualCasualtyCount[(int)opponent, troopTypeIdx];
			// Report casualties times the actual spawn ratio gives fractional visual casualties.
			// Only the change in the integer part below becomes units to hit.
			var visualCount = oldVisualCount + troopTypeBombardmentCasualties.Array[troopTypeIdx] * reportToVisualRatios_Actual[(int)opponent, troopTypeIdx];
			visualCasualtyCount[(int)opponent, (int)troopType] = visualCount;
			var bombardmentCasualties = Mathf.FloorToInt(visualCount) - Mathf.FloorToInt(oldVisualCount);

			BombardmentPhase(opponent, troopType, bombardmentCasualties, bombardmentDelay, bombardmentDuration);
		}

		RandomBombardmentPhase(opponent, bombardmentDelay, bombardmentDuration);
	}

	/// <summary>
	/// Hits the units of this side and troop type that are nearest the centre line, one strike for
	/// each unit.
	/// </summary>
	private void BombardmentPhase(GroundBattleOpponent opponent, GroundBattleTroopType troopType, int casualties, float bombardmentDelay, float bombardmentDuration)
	{
		// damagePhaseUnits is created on first use and reused afterwards, so the list returned
		// here is only valid until the next call.
		GetHitUnits(opponent, troopType, casualties, ref damagePhaseUnits);
		
		IGameObjectPoolService gameObjectPoolManager = Services.GetService<IGameObjectPoolService>();
		for (int i = 0; i < damagePhaseUnits.Count; i++)
		{
			var unit = damagePhaseUnits[i];
			// Direction +1 for the local side and −1 for the other, matching the x mirroring that
			// SpawnUnit applies. The strike lands at a random x offset from the unit, away from
			// the centre.
			float deltaX = (opponent == LocalOpponent ? 1 : -1);
			Vector3 targetPosition = new Vector3(unit.Tfm.position.x + deltaX * UnityEngine.Random.Range(ViewerConfig.BombardmentOffsetXMin, ViewerConfig.BombardmentOffsetXMax),
				0f, unit.Tfm.position.z);
			SpawnBombardmentFX(gameObjectPoolManager, opponent, bombardmentDelay, bombardmentDuration, unit, targetPosition);
		}
	}

	private void RandomBombardmentPhase(GroundBattleOpponent opponent, float bombardmentDelay, float bombardmentDuration)
	{
		IGameObjectPoolService gameObjectPoolManager = Services.GetService<IGameObjectPoolService>();
		// UnityEngine.Random.Range with int arguments excludes its maximum, so +1 makes
		// RandomBombardmentCountMax itself reachable.
		var randomMissilesCount = UnityEngine.Random.Range(ViewerConfig.RandomBombardmentCountMin, ViewerConfig.RandomBombardmentCountMax + 1);
		for (int i = 0; i < randomMissilesCount; i++)
		{
			float deltaX = (opponent == LocalOpponent ? 1 : -1);
			Vector3 targetPosition = new Vector3(deltaX * UnityEngine.Random.Range(ViewerConfig.RandomBombardmentXMin, ViewerConfig.RandomBombardmentXMax),
				0f, UnityEngine.Random.Range(ViewerConfig.RandomBombardmentZMin, ViewerConfig.RandomBombardmentZMax));
			// No unit is attached, so the explosion is not linked to any casualty.
			GroundBattleUnit unit = null;
			SpawnBombardmentFX(gameObjectPoolManager, opponent, bombardmentDelay, bombardmentDuration, unit, targetPosition);
		}
	}

	/// <summary>
	/// Spawns a pooled target marker and a pooled explosion at the same spot, both placed under
	/// VFXContainer so that ClearBattlefield can find them. Each gets a start time of
	/// bombardmentDelay plus a random fraction of the duration. The marker is initialized with the
	/// opposite side, while the explosion gets the bombarded side and the optional unit.
	/// </summary>
	private void SpawnBombardmentFX(
		IGameObjectPoolService gameObjectPoolManager,
		GroundBattleOpponent opponent, 
		float bombardmentDelay, 
		float bombardmentDuration,
		GroundBattleUnit unit,
		Vector3 targetPosition)
	{
		GroundBattleOpponent opposingOpponent = (opponent == GroundBattleOpponent.Attacker) ? GroundBattleOpponent.Defender : GroundBattleOpponent.Attacker;
		GameObject targetPrefab = gameObjectPoolManager.Instantiate(bombardmentTargetPrefab, targetPosition, Quaternion.identity, null, true);
		Transform targetTransform = targetPrefab.GetComponent<Transform>();
		targetTransform.SetParent(VFXContainer);
		BombardmentTarget target = targetPrefab.GetComponent<BombardmentTarget>();
		target.Init(this.GroundBattleRenderer, opposingOpponent, bombardmentDelay + bombardmentDuration * UnityEngine.Random.Range(this.ViewerConfig.BombardmentTargetDelayMin, this.ViewerConfig.BombardmentTargetDelayMax));

		var explosionPrefab = gameObjectPoolManager.Instantiate(bombardmentExplosionPrefab, targetPosition, Quaternion.identity, null, true);
		Transform explosionTransform = explosionPrefab.GetComponent<Transform>();
		explosionTransform.SetParent(this.VFXContainer);
		BombardmentExplosion explosion = explosionPrefab.GetComponent<BombardmentExplosion>();
		explosion.Init(this.GroundBattleRenderer, unit, opponent, bombardmentDelay + bombardmentDuration * UnityEngine.Random.Range(ViewerConfig.BombardmentExplosionDelayMin, ViewerConfig.BombardmentExplosionDelayMax));
	}

	/// <summary>
	/// Only units that AssignVictims gave a VisualKiller for this round are wounded and play their
	/// hit reaction.
	/// </summary>
	private void DamagePhase(GroundBattleBattleReportRound round, float damageDuration)
	{
		for (int i = 0; i < units.Count; i++)
		{
			GroundBattleUnit unit = units[i];
			if (unit.VisualKiller != null)
			{
				unit.Wound();
				unit.Hit(damageDuration);
			}
		}
	}

	/// <summary>
	/// Picks up to casualties units of the given side and troop type, choosing the one with the
	/// smallest |x| each time. Picked units leave the pool, so none is chosen twice, and fewer are
	/// returned when the pool runs out. For example, units at x = 3, −1 and 2 with 2 casualties
	/// give the units at −1 and then 2.
	/// </summary>
	private void GetHitUnits(GroundBattleOpponent opponent, GroundBattleTroopType troopType, int casualties, ref List<GroundBattleUnit> hitUnits)
	{
		// The caller's list is created on first use, otherwise cleared, so it holds only this
		// call's picks.
		if (hitUnits == null)
		{
			hitUnits = new List<GroundBattleUnit>();
		}
		else
		{
			hitUnits.Clear();
		}

		GetUnits(opponent, troopType, ref hitUnitsPool);
		for (var n = 0; n < casualties && hitUnitsPool.Count > 0; n++)
		{
			int selectedIdx = 0;
			// Starts above any real distance, so the first unit is always chosen until a closer
			// one is found. On ties the earlier unit wins.
			float minDist = float.MaxValue;
			for (int i = 0; i < hitUnitsPool.Count; i++)
			{
				var unit = hitUnitsPool[i];
				float dist = Mathf.Abs(unit.Tfm.position.x);
				if (dist < minDist)
				{
					selectedIdx = i;
					minDist = dist;
				}
			}
			var selectedUnit = hitUnitsPool[selectedIdx];
			hitUnits.Add(selectedUnit);
			hitUnitsPool.RemoveAt(selectedIdx);
		}
	}

	#endregion

	// Update damage Data to visuals
	private void PrepareRound(int roundIndex)
	{
		// Units reset their per-round state before the kill tables and victim links are rebuilt.
		for (int unitIdx = 0; unitIdx < units.Count; unitIdx++)
		{
			units[unitIdx].InitRound(roundIndex);
		}

		// ComputeDamageData must come first: it replaces currentRoundDamageData, which the
		// first-fire counting and GetAliveReportUnitCount use during this round.
		ComputeDamageData(roundIndex);
		AssignVictims(roundIndex);
	}

	/// <summary>
	/// The whole timeline: spawn sound, start delay, bombardment, a pause, then every report round,
	/// then the conclusion and exit after ExitBattleDelay. Each wait uses
	/// WaitForGroundBattleViewerSeconds with durations computed ahead by the scheduling methods.
	/// </summary>
	private IEnumerator RunBattleCoroutine()
	{
		PlayAudioMaterial(spawnAudioMaterial);

		yield return new WaitForGroundBattleViewerSeconds(ViewerConfig.BombardmentStartDelay);

		float bombardmentPhaseTotalDuration = 0f;
		float bombardmentDelay = 0f;
		SetCurrentPhase(PhaseType.BombardmentPhase);
		// Only sides with a positive bombardment casualty entry get a bombardment, and each starts
		// after the previous one's end plus a transition. For example, with a duration of 2 and a
		// transition of 0.5, both sides run over [0,2] and [2.5,4.5], and the wait below is 4.5.
		// With no casualties the wait is 0.
		for (var opponentIdx = 0; opponentIdx < opponents.Length; opponentIdx++)
		{
			if(Array.Exists(battleReport.OpponentTroopTypeBombardmentCasualties[opponentIdx].Array, count => count > 0))
			{ 
				BombardmentPhase(opponents[opponentIdx], battleReport.OpponentTroopTypeBombardmentCasualties[opponentIdx], bombardmentDelay, ViewerConfig.BombardmentOpponentPhaseDuration);
				bombardmentPhaseTotalDuration = bombardmentDelay + ViewerConfig.BombardmentOpponentPhaseDuration;
				bombardmentDelay = bombardmentPhaseTotalDuration + ViewerConfig.BombardmentOpponentPhasesTransitionTime;
			}
		}
		yield return new WaitForGroundBattleViewerSeconds(bombardmentPhaseTotalDuration);

		SetCurrentPhase(PhaseType.BombardmentToAttackPhase);
		yield return new WaitForGroundBattleViewerSeconds(ViewerConfig.BombardmentToAttackTransitionTime);

		SetCurrentPhase(PhaseType.AttackPhase);

		int roundIndex = 0;
		// Rounds are visited in report order. A round where any side starts with every troop type
		// at zero is skipped without delay.
		while (roundIndex < battleReport.RoundsCount)
		{
			// Round is supposed to be active
			currentRoundIndex = roundIndex;
			bool allSidesAlive = true;
			for (var opponentIdx = 0; opponentIdx < opponents.Length; opponentIdx++)
			{
				// The flag is overwritten for each side and the loop stops at the first side with
				// no units, so the flag ends up true only when every side has units.
				allSidesAlive = Array.Exists(battleReport.Rounds[roundIndex].OpponentTroopTypeInitCounts[opponentIdx].Array, number => number > 0);
				if (!allSidesAlive)
				{
					break;
				}
			}

			if (allSidesAlive)
			{
				PrepareRound(roundIndex);

				// Run the round
				float roundTotalDuration = RunRound(roundIndex);
				yield return new WaitForGroundBattleViewerSeconds(roundTotalDuration);

				// Damage Phase
				DamagePhase(battleReport.Rounds[roundIndex], ViewerConfig.DamageDuration);
				yield return new WaitForGroundBattleViewerSeconds(ViewerConfig.DamageDuration);

				// The gap between rounds is left out only after the report's last round index. It
				// is still added before a last round that is then skipped.
				if (roundIndex < battleReport.RoundsCount - 1)
				{
					yield return new WaitForGroundBattleViewerSeconds(ViewerConfig.NextRoundDelay);
				}
			}

			roundIndex++;
		}

		// The conclusion is shown only when a GUI service exists and the screen window can be
		// obtained.
		if (Services.GetService<IGuiService>() != null)
		{
			var screen = Gui.GuiService.GetWindow<GroundBattleScreen>(true);
			if (screen != null)
			{
				screen.DisplayConclusion();
			}
		}

		SetCurrentPhase(PhaseType.EndPhase);
		yield return new WaitForGroundBattleViewerSeconds(ViewerConfig.ExitBattleDelay);

		PlayAudioMaterial(this.exitAudioMaterial);
		Exit();
	}
	
	#region Audio

	/// <summary>
	/// Schedules a sound without blocking, through a separate coroutine. StopAllCoroutines in
	/// PrepareBattle also cancels sounds still pending.
	/// </summary>
	private void PlayAudioMaterialAsync(AudioMaterial audioMaterial, float delay)
	{
		StartCoroutine(PlayAudioMaterialCoroutine(audioMaterial, delay));
	}

	private IEnumerator PlayAudioMaterialCoroutine(AudioMaterial audioMaterial, float delay)
	{
		yield return new WaitForGroundBattleViewerSeconds(delay);
		PlayAudioMaterial(audioMaterial);
	}

	#endregion
	
	#region DamageData

	// Caches the proportion of total troopType death count that each troopType will "inflict" for this round and attack phase.
	private void ComputeDamageData(int roundIndex)
	{
		// A new instance is created every round, so fired counts and kill tables never carry over
		// between rounds.
		currentRoundDamageData = new RoundDamageData();
		GroundBattleBattleReportRound round = battleReport.Rounds[roundIndex];
		for (int opponentIdx = 0; opponentIdx < opponents.Length; opponentIdx++)
		{
			// With two sides, 1 − index gives the other side. Here that is the side credited with
			// the deaths of opponentIdx's units.
			int victimOpponentIndex = 1 - opponentIdx;
			for (int troopTypeIdx = 0; troopTypeIdx < troopTypes.Length; troopTypeIdx++)
			{
				// Report deaths of this troop type during the round: its initial count minus its
				// final count.
				int deathCount = round.OpponentTroopTypeInitCounts[opponentIdx].Array[troopTypeIdx] - round.OpponentTroopTypeFinalCounts[opponentIdx].Array[troopTypeIdx];
				currentRoundDamageData.visualUnitInitialCount[opponentIdx, troopTypeIdx] = 0f;
				currentRoundDamageData.visualUnitHavingFiredCount[opponentIdx, troopTypeIdx] = 0f;
				if (HasUnits(opponents[opponentIdx], troopTypes[troopTypeIdx]))
				{
					// Counts the spawned units of the dying side. GetAliveReportUnitCount later
					// reads this entry as the shooters of the other side.
					currentRoundDamageData.visualUnitInitialCount[opponentIdx, troopTypeIdx] += this.indexedUnits[opponentIdx][troopTypeIdx].Count;
				}
				
				if (deathCount > 0)
				{
					float[,,] killsCount = currentRoundDamageData.reportKillsCount;
					float totalInflictedDamage = 0f;
					for (int shooterTroopTypeIdx = 0; shooterTroopTypeIdx < troopTypes.Length; shooterTroopTypeIdx++)
					{
						float inflictedDamage = round.OpponentTroopTypeInflictedDamages[victimOpponentIndex].Array[shooterTroopTypeIdx].Array[troopTypeIdx];
						killsCount[victimOpponentIndex, shooterTroopTypeIdx, troopTypeIdx] = inflictedDamage;
						totalInflictedDamage += inflictedDamage;
					}

					// Deaths are only split when some damage was recorded against this troop type.
					// The division below needs a positive total.
					Game.Assert(totalInflictedDamage > 0);
					float previsualCasualties = 0f;
					for (int shooterTroopTypeIdx2 = 0; shooterTroopTypeIdx2 < troopTypes.Length; shooterTroopTypeIdx2++)
					{
						// Scales each shooter type's damage so the shares add up to the deaths.
						// For example, 3 deaths from damages 10, 20 and 30 give 0.5, 1 and 1.5.
						killsCount[victimOpponentIndex, shooterTroopTypeIdx2, troopTypeIdx] *= deathCount / totalInflictedDamage;
						previsualCasualties += killsCount[victimOpponentIndex, shooterTroopTypeIdx2, troopTypeIdx];
					}

					// Float rounding can leave the sum slightly off. The gap is added to the first
					// shooter share larger than the gap, so that share cannot turn negative.
					if (previsualCasualties != deathCount)
					{
						for (int shooterTroopTypeIdx3 = 0; shooterTroopTypeIdx3 < troopTypes.Length; shooterTroopTypeIdx3++)
						{
							float missingCasualties = deathCount - previsualCasualties;
							if (killsCount[victimOpponentIndex, shooterTroopTypeIdx3, troopTypeIdx] > Mathf.Abs(missingCasualties))
							{
								killsCount[victimOpponentIndex, shooterTroopTypeIdx3, troopTypeIdx] += missingCasualties;
								break;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Links each unit that dies this round to a killer on the other side. This uses the same
	/// fractional accumulator as bombardment, so the number of units killed matches the actual
	/// spawn ratio.
	/// </summary>
	private void AssignVictims(int roundIndex)
	{
		var round = battleReport.Rounds[roundIndex];
 		// Reset data
		for (int i = 0; i < units.Count; i++)
		{
			// Clears the previous round's links on every unit first. The asserts below expect each
			// victim to start without a killer.
			units[i].VisualVictims.Clear();
			units[i].VisualKiller = null;
		}
		
		for (var opponentIdx = 0; opponentIdx < opponents.Length; opponentIdx++)
		{
			var victimOpponentIndex = 1 - opponentIdx;
			Dictionary<int, List<GroundBattleUnit>> victimUnits = indexedUnits[opponentIdx];

			for (var troopTypeIdx = 0; troopTypeIdx < troopTypes.Length; troopTypeIdx++)
			{
				if (victimUnits.ContainsKey(troopTypeIdx) && victimUnits[troopTypeIdx].Count > 0)
				{
					var oldVisualCount = visualCasualtyCount[opponentIdx, troopTypeIdx];
					var visualCount = oldVisualCount;
					// Report deaths for this round times the actual ratio. Only the change in the
					// integer part becomes units to kill.
					visualCount += (round.OpponentTroopTypeInitCounts[opponentIdx].Array[troopTypeIdx] - round.OpponentTroopTypeFinalCounts[opponentIdx].Array[troopTypeIdx]) * reportToVisualRatios_Actual[opponentIdx, troopTypeIdx];
					visualCasualtyCount[opponentIdx, troopTypeIdx] = visualCount;

					var visualDeathCount = Mathf.FloorToInt(visualCount) - Mathf.FloorToInt(oldVisualCount);
					if (visualDeathCount > 0)
					{
						// Works on a copy, so reordering it does not disturb the indexed list that
						// other code reads.
						List<GroundBattleUnit> unitOfTroopTypeToBeKilled = new List<GroundBattleUnit>(victimUnits[troopTypeIdx]);
						unitOfTroopTypeToBeKilled.Shuffle(); // Random which units will be killed

						float[] byTroopTypeUnitDamages = new float[troopTypes.Length];

						float totalDealtDamage = 0f;
						for (int i = 0; i < troopTypes.Length; i++)
						{
							byTroopTypeUnitDamages[i] = round.OpponentTroopTypeInflictedDamages[victimOpponentIndex].Array[i].Array[troopTypeIdx];
							totalDealtDamage += byTroopTypeUnitDamages[i];
						}

						Game.Assert(totalDealtDamage > 0);
						for (var sourceOpponentTroopTypeIdx = 0; sourceOpponentTroopTypeIdx < troopTypes.Length; sourceOpponentTroopTypeIdx++)
						{
							// Scales each shooter type's damage so that together they add up to
							// visualDeathCount.
							byTroopTypeUnitDamages[sourceOpponentTroopTypeIdx] *= visualDeathCount / totalDealtDamage;
						}

						// Prepare visual counts
						float previous = 0f;
						float antePrevious = 0f;
						// Splits whole deaths by the floors of running totals, so the parts always
						// add up to the floor of the total. For example, 3 deaths with shares 1.5,
						// 0.9 and 0.6 give running totals 1.5, 2.4 and 3.0, floors 1, 2 and 3, and
						// kill counts 1, 1 and 1.
						for (var troopTypeIdx2 = 0; troopTypeIdx2 < troopTypes.Length; troopTypeIdx2++)
						{
							antePrevious = antePrevious + byTroopTypeUnitDamages[troopTypeIdx2];
							byTroopTypeUnitDamages[troopTypeIdx2] = Mathf.Floor(antePrevious) - Mathf.Floor(previous);
							previous = antePrevious;
						}

						// Runs on through all shooter types, so each doomed unit in the reordered
						// copy is used only once.
						int killedUnitIndex = 0;
						for (int troopTypeIdx2 = 0; troopTypeIdx2 < troopTypes.Length; troopTypeIdx2++)
						{
							int killCount = (int)byTroopTypeUnitDamages[troopTypeIdx2];
							if (killCount > 0)
							{
								List<GroundBattleUnit> killerTroopTypeUnitCollection = new List<GroundBattleUnit>();
								GetUnits(opponents[victimOpponentIndex], troopTypes[troopTypeIdx2], ref killerTroopTypeUnitCollection);

								// Shuffle killers list to prevent always identical inflictions when a same troop type have multiple class of units (especially tanks)
								killerTroopTypeUnitCollection.Shuffle();

								// Sort killers by number of victims so far to balance kills evenly
								killerTroopTypeUnitCollection.Sort(CompareGroundBattleUnitByKillCount);

								// Kills go to the sorted killers in turn and wrap around, so a
								// single killer can take several victims.
								int killerIdx = 0;
								for (int k = 0; k < killCount; k++)
								{
									GroundBattleUnit killedUnit = unitOfTroopTypeToBeKilled[killedUnitIndex];
									GroundBattleUnit killerUnit = killerTroopTypeUnitCollection[killerIdx];
									
									Game.Assert(killedUnit.VisualKiller == null);
									Game.Assert(!killerUnit.VisualVictims.Contains(killedUnit));
									killedUnit.VisualKiller = killerUnit;
									killerUnit.VisualVictims.Add(killedUnit);
									killerIdx++;
									killedUnitIndex++;

									// Shift selected killer
									if (killerIdx == killerTroopTypeUnitCollection.Count)
									{
										killerIdx = 0;
									}
								}
							}
						}
					}
				}
			}
		}
	}
	
	#endregion

	// Executes attack phases for the specified round and returns total duration.
	private float RunRound(int roundIndex)
	{
		Diagnostics.Log("{0}: Round#{1}", Time.time, roundIndex + 1);
		
		PlayAudioMaterial(roundAudioMaterial);

		// Cleared before any hit this round, so OnRoundFirstUnitHit fires again in this round.
		roundFirstUnitWasHit = false;

		GroundBattleBattleReportRound round = battleReport.Rounds[roundIndex];
		// Always zero. Only a delay that has already grown past it gets the transition between
		// phases.
		float roundStartDelay = 0;
		float delay = 0;
		for (int troopTypeIdx = 0; troopTypeIdx < troopTypes.Length; troopTypeIdx++)
		{
			float phaseDelay = delay;
			if (delay > roundStartDelay)
			{
				phaseDelay += ViewerConfig.TransitionTimeBetweenAttackPhases;
			}
			float troopTypeAttackDuration = RunAttackPhase(round, troopTypeIdx, phaseDelay);
			if (troopTypeAttackDuration > 0)
			{
				delay = phaseDelay + troopTypeAttackDuration;
			}
		}

		return delay - roundStartDelay;
	}

	/// <summary>
	/// Triggers an attack phase on all units in the corresponding formation of each opponent at specified index phase
	/// </summary>
	/// <param name="round"></param>
	/// <param name="indexAttackPhase"></param>
	/// <param name="delay"></param>
	/// <returns>the total duration of the attack phase</returns>
	private float RunAttackPhase(GroundBattleBattleReportRound round, int indexAttackPhase, float delay)
	{
		// First pass: a side takes part if any formation attack phase with this index names a
		// troop type for which the side still has units.
		bool hasUnitForAttackPhase = false;
		bool[] opponentsHasUnitForAttackPhase = new bool[GroundBattle.OpponentCount];
		for (int opponentIdx = 0; opponentIdx < opponents.Length; opponentIdx++)
		{
			for (int attackPhaseIdx = 0; attackPhaseIdx < formations[opponentIdx].AttackPhases.Length; attackPhaseIdx++)
			{
				var attackPhase = formations[opponentIdx].AttackPhases[attackPhaseIdx];
				if (attackPhase.phaseIndex == indexAttackPhase
				    && HasUnits(opponents[opponentIdx], attackPhase.TroopType))
				{
					hasUnitForAttackPhase = true;
					opponentsHasUnitForAttackPhase[opponentIdx] = true;
					break;
				}
			}
		}

		// Second pass: each side that takes part gets its own slot of approach, transition and
		// shooting, and the second side starts after an extra transition. For example, with
		// approach 1, transition 0.2, shooting 1.5 and an opponent gap of 0.3, the sides start at
		// delay and at delay + 3.0, and 5.7 is returned.
		float attackPhaseDelay = delay;
		float opponentDelay = attackPhaseDelay;
		if (hasUnitForAttackPhase)
		{
			for (int opponentIdx = 0; opponentIdx < opponents.Length; opponentIdx++)
			{
				if (!opponentsHasUnitForAttackPhase[opponentIdx])
				{
					continue;
				}

				if (opponentDelay > attackPhaseDelay)
				{
					// Not supposed to be played for the first time
					opponentDelay += ViewerConfig.TransitionTimeBetweenOpponentAttackPhases;
				}

				for (int attackPhaseIdx = 0; attackPhaseIdx < formations[opponentIdx].AttackPhases.Length; attackPhaseIdx++)
				{
					var attackPhase = formations[opponentIdx].AttackPhases[attackPhaseIdx];
					// Every matching entry is triggered, including troop types with no units. The
					// sounds are still queued, but ApproachPhase and AttackPhase find no unit.
					if (attackPhase.phaseIndex == indexAttackPhase)
					{
						// The four sound cues are timed to the start of the approach, the end of
						// the approach, the start of shooting and the end of shooting.
						PlayAudioMaterialAsync(approachStartAudioMaterial, opponentDelay);
						PlayAudioMaterialAsync(approachEndAudioMaterial, opponentDelay + ViewerConfig.AttackApproachDuration);
						PlayAudioMaterialAsync(attackStartAudioMaterial, opponentDelay + ViewerConfig.AttackApproachDuration + ViewerConfig.ApproachToShootTransitionTime);
						PlayAudioMaterialAsync(attackEndAudioMaterial, opponentDelay + ViewerConfig.AttackApproachDuration + ViewerConfig.ApproachToShootTransitionTime + ViewerConfig.AttackShootDuration);

						ApproachPhase(opponents[opponentIdx], attackPhase.TroopType, opponentDelay, ViewerConfig.AttackApproachDuration);
						AttackPhase(opponents[opponentIdx], attackPhase.TroopType, opponentDelay + ViewerConfig.AttackApproachDuration + ViewerConfig.ApproachToShootTransitionTime, ViewerConfig.AttackShootDuration);

					}
				}

				opponentDelay += ViewerConfig.AttackApproachDuration + ViewerConfig.ApproachToShootTransitionTime + ViewerConfig.AttackShootDuration;
			}
		}

		// Zero when no side has units for this phase index, which is how RunRound tells that a
		// phase was empty.
		return opponentDelay - attackPhaseDelay;
	}

	#region Unity Methods

	private void Update()
	{
		// Tells every unit about a changed timeScale, whether it came from the inspector or from
		// the TimeScale setter.
		if (oldTimeScale != this.timeScale)
		{
			oldTimeScale = this.timeScale;
			this.OnTimeScaleChanged();
		}

		// CurrentTime moves at the viewer's own scaled rate and is reset to zero by RunBattle.
		DeltaTime = Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;
		DeltaTime *= TimeScale;
		CurrentTime += DeltaTime;

		// ESC: Exit battle
		if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1))
		{
			Exit(instant : false); 
		}
	}

	#endregion

	#region Properties

	/// <summary>
	/// Set in the constructor, so it refers to the most recently constructed viewer.
	/// </summary>
	public static GroundBattleViewer Instance
	{
		get;
		private set;
	}
	public float Scale
	{
		get;
		private set;
	}
	public Transform VFXContainer
	{
		get { return this.vfxContainer; }
	}
	public GroundBattleOpponent LocalOpponent
	{
		get;
		private set;
	}
	public GroundBattleOpponent RemoteOpponent
	{
		get { return (LocalOpponent == GroundBattleOpponent.Attacker) ? GroundBattleOpponent.Defender : GroundBattleOpponent.Attacker; }
	}
	/// <summary>
	/// Looks up the renderer among the children on first use and keeps it once found. A null result
	/// is looked up again on the next access.
	/// </summary>
	public GroundBattleTerrainRenderer GroundBattleRenderer
	{
		get
		{
			if (this.groundBattleRenderer == null)
			{
				this.groundBattleRenderer = this.GetComponentInChildren<GroundBattleTerrainRenderer>();
			}
			return this.groundBattleRenderer;
		}
	}
	/// <summary>
	/// Loads the "Default" entry of the config database on first use. While the config is missing,
	/// each access logs an error and returns null.
	/// </summary>
	public GroundBattleViewerConfig ViewerConfig
	{
		get
		{
			if (this.cachedViewerConfig == null)
			{
				IDatabase<GroundBattleViewerConfig> database = Databases.GetDatabase<GroundBattleViewerConfig>(false);
				if (database == null)
				{
					Diagnostics.LogError("Unable to get GroundBattleViewerConfig database!");
					return null;
				}
				this.cachedViewerConfig = database.GetValue("Default");
			}
			if (this.cachedViewerConfig == null)
			{
				Diagnostics.LogError("Unable to get \"Default\" GroundBattleViewerConfig!");
			}
			return this.cachedViewerConfig;
		}
	}
	public Color WoundedUnitColor { get { return this.woundedUnitColor; } }
	public Color WoundedSocleColor { get { return this.woundedSocleColor; } }
	public Color FlashUnitColor { get { return this.flashUnitColor; } }
	public Color FlashSocleColor { get { return this.flashSocleColor; } }
	public AnimationCurve FlashAnimationCurve { get { return this.flashAnimationCurve; } }
	public float FlashDuration { get { return this.flashDuration; } }
	public PhaseType CurrentPhase { get { return this.currentPhase; } }
	public float CurrentTime
	{
		get;
		private set;
	}
	public float TimeScale
	{
		get
		{
			return this.timeScale;
		}
		set
		{
			this.timeScale = value;
		}
	}
	public float DeltaTime
	{
		get;
		private set;
	}
	/// <summary>
	/// Fetched lazily and not cached while null. Unlike UnitConfigDatabase, it logs nothing when
	/// the database is missing.
	/// </summary>
	private IDatabase<GroundBattleFormationDefinition> FormationDatabase
	{
		get
		{
			if (cachedFormationDatabase == null)
			{
				cachedFormationDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<GroundBattleFormationDefinition>(false);
			}

			return cachedFormationDatabase;
		}
	}
	private IDatabase<GroundBattleUnitConfig> UnitConfigDatabase
	{
		get
		{
			if (cachedUnitConfigDatabase == null)
			{
				cachedUnitConfigDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<GroundBattleUnitConfig>(false);
			}

			if (cachedUnitConfigDatabase == null)
			{
				Diagnostics.LogError("Unable to get GroundBattleUnitConfig database!");
			}
			return cachedUnitConfigDatabase;
		}
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Sets everything up for a new battle: it stops running coroutines, stores the report, clears
	/// old units, picks the terrain, resolves a formation for each side, sets the ratios and spawns
	/// units. If a formation is missing, it falls back to defaultFormationName, and if that is
	/// missing too the formation stays null and SpawnPhase asserts.
	/// </summary>
	public void PrepareBattle(GroundBattleBattleReport battleReport, GroundBattleOpponent localOpponent, GroundBattle groundBattle, string[] strategyNames = null)
	{
		StopAllCoroutines();

		this.battleReport = battleReport;
		this.currentRoundIndex = 0;
		this.LocalOpponent = localOpponent;

		// Scale is always set to 1 here.
		this.Scale = 1f;

		this.ClearBattlefield();

		StaticString battleLocation = (groundBattle != null) ? groundBattle.DefenderEmpire.Faction.Affinity.Name : StaticString.Empty;
		this.GroundBattleRenderer.PickTerrainMaterialGroup(battleLocation, groundBattle != null && groundBattle.DefenderNode is SpecialNode);
		
		if (groundBattle != null)
		{
			// A live battle's own strategies take priority, then explicitly given names, then the
			// default for both sides.
			strategies[0] = groundBattle.AttackerStrategy;
			strategies[1] = groundBattle.DefenderStrategy;
		}
		else if (strategyNames != null)
		{
			strategies[0] = strategyNames[0];
			strategies[1] = strategyNames[1];
		}
		else
		{
			strategies[0] = defaultFormationName;
			strategies[1] = defaultFormationName;
		}

		for (int opponentIdx = 0; opponentIdx < opponents.Length; opponentIdx++)
		{
			GroundBattleFormationDefinition formation = null;
			StaticString strategyName = strategies[opponentIdx];
			if (!this.FormationDatabase.TryGetValue(strategyName, out formation))
			{
				Game.LogWarning("[GroundBattle] Could not find a formation definition for the strategy '{0}', reverting to default '{1}' strategy.", strategyName, defaultFormationName);

				// Revert to standard if we don't have a valid formation def for this strategy
				if (!this.FormationDatabase.TryGetValue(defaultFormationName, out formation))
				{
					Game.LogError("[GroundBattle] Could not find a formation definition for the default formation '{0}'.", defaultFormationName);
				}
			}
			formations[opponentIdx] = formation;
		}

		// Positions 0, 1 and 2 follow the troop type enum's value order, so the infantry, tank and
		// plane mapping depends on that order.
		reportToVisualRatios_Wanted[0] = this.infantryUnitCountRatio;
		reportToVisualRatios_Wanted[1] = this.tankUnitCountRatio;
		reportToVisualRatios_Wanted[2] = this.planeUnitCountRatio;

		this.gameObject.SetActive(true);

		SetCurrentPhase(PhaseType.ReadyToStart);

		// Must run after formations and ratios are set, because SpawnPhase reads both.
		this.SpawnPhase();

		// Forcibly exit transitions, in case e.g. screens didn't fully finish transitioning out
		var components = this.GetComponents<BaseShaderEvolverComponent>();
		for (int count = (components != null) ? components.Length : 0, i = 0; i < count; i++)
		{
			components[i].ForceStatus(false);
		}
	}

	/// <summary>
	/// Starts the timeline for the battle set up by PrepareBattle. It shows the battle screen,
	/// restarts viewer time and either plays the appear transition or jumps straight to its end.
	/// </summary>
	public void RunBattle(bool playTransition)
	{
		if (Services.GetService<IGuiService>() != null)
		{
			Gui.GuiService.ShowWindow<GroundBattleScreen>(false);
		}

		CurrentTime = 0;

		// Trigger appear shader transition on battle and all children having one
		var components = this.GetComponents<BaseShaderEvolverComponent>();
		for (int count = (components != null) ? components.Length : 0, i = 0; i < count; i++)
		{
			if (playTransition)
			{
				components[i].StartOrReverse(true);
			}
			else
			{
				components[i].ForceStatus(true);
			}
		}

		this.StartCoroutine(this.RunBattleCoroutine());
	}

	public void ClearBattlefield()
	{
		var gameObjectPoolManager = Services.GetService<IGameObjectPoolService>();

		// The loop always takes units[0], so it ends only when ForceExit or Recycle leads to
		// UnregisterUnit removing that unit from units.
		while (this.units.Count > 0)
		{
			var unit = this.units[0];
			unit.ForceExit();
			gameObjectPoolManager.Recycle(unit.gameObject);
		}

		// Catches the bombardment effects that SpawnBombardmentFX placed under this container, as
		// long as they carry a GroundBattleVFX component.
		var vfxs = this.VFXContainer.GetComponentsInChildren<GroundBattleVFX>();
		for (int i = 0; i < vfxs.Length; i++)
		{
			var vfx = vfxs[i];
			vfx.ForceExit();
			gameObjectPoolManager.Recycle(vfx.gameObject);
		}
	}

	public Color GetOpponentUnitColor(GroundBattleOpponent opponent)
	{
		return (opponent == GroundBattleOpponent.Attacker) ? this.attackerUnitColor : this.defenderUnitColor;
	}

	public Color GetOpponentSocleColor(GroundBattleOpponent opponent)
	{
		return (opponent == GroundBattleOpponent.Attacker) ? this.attackerSocleColor : this.defenderSocleColor;
	}

	/// <summary>
	/// Maps true to the local side's unit color and false to the other side's.
	/// </summary>
	public Color GetOpponentColor(bool localOpponent)
	{
		return (localOpponent == true) ? this.GetOpponentUnitColor(this.LocalOpponent) : this.GetOpponentUnitColor(this.RemoteOpponent);
	}

	/// <summary>
	/// Fills the caller's list (created when null, otherwise cleared) with a copy of one side's
	/// units. Changing the list does not affect the index.
	/// </summary>
	public void GetPlayerUnits(GroundBattleOpponent opponent, ref List<GroundBattleUnit> units)
	{
		if (units == null)
		{
			units = new List<GroundBattleUnit>();
		}
		else
		{
			units.Clear();
		}

		int index = (int)opponent;
		if (unitsByOpponent.ContainsKey(index))
		{
			units.AddRange(unitsByOpponent[index]);
		}
	}

	/// <summary>
	/// Same pattern for one side and troop type. The result is empty when nothing of that kind was
	/// ever registered.
	/// </summary>
	public void GetUnits(GroundBattleOpponent opponent, GroundBattleTroopType troopType, ref List<GroundBattleUnit> units)
	{
		if (units == null)
		{
			units = new List<GroundBattleUnit>();
		}
		else
		{
			units.Clear();
		}

		int opponentIndex = (int)opponent;
		int troopTypeIndex = (int)troopType;
		if (indexedUnits.ContainsKey(opponentIndex) && indexedUnits[opponentIndex].ContainsKey(troopTypeIndex))
		{
			units.AddRange(indexedUnits[opponentIndex][troopTypeIndex]);
		}
	}

	public bool HasUnits(GroundBattleOpponent opponent, GroundBattleTroopType troopType)
	{
		int opponentIndex = (int)opponent;
		int troopTypeIndex = (int)troopType;
		return (indexedUnits.ContainsKey(opponentIndex) 
			&& indexedUnits[opponentIndex].ContainsKey(troopTypeIndex)
			&& indexedUnits[opponentIndex][troopTypeIndex].Count > 0);
	}

	/// <summary>
	/// Returns the count of units matching troop type and opponent as visible depending on current PhaseType
	/// </summary>
	public int GetAliveReportUnitCount(GroundBattleOpponent opponent, GroundBattleTroopType troopType)
	{
		int opponentIndex = (int)opponent;
		int antiOpponentIndex = 1 - opponentIndex;
		int troopTypeIndex = (int)troopType;
		switch (this.currentPhase)
		{
			case PhaseType.NotInitalized:
			case PhaseType.ReadyToStart:
			case PhaseType.SpawnPhase:
				return this.battleReport.OpponentTroopTypeInitCounts[opponentIndex].Array[troopTypeIndex];
			case PhaseType.BombardmentPhase:
			case PhaseType.BombardmentToAttackPhase:
				return this.battleReport.Rounds[this.currentRoundIndex].OpponentTroopTypeInitCounts[opponentIndex].Array[troopTypeIndex];
			case PhaseType.AttackPhase:
			case PhaseType.EndPhase:
				float realUnitCount = this.battleReport.Rounds[this.currentRoundIndex].OpponentTroopTypeInitCounts[opponentIndex].Array[troopTypeIndex];
				float visualEnemyLosses = 0f;
				for (int i = 0; i < GroundBattle.TroopTypeCount; ++i)
				{
					if (currentRoundDamageData.visualUnitInitialCount[antiOpponentIndex, i] > 0f)
					{
						float actuallyDamagingUnitCount = this.currentRoundDamageData.visualUnitHavingFiredCount[antiOpponentIndex, i];
						float enemyVisualUnitCount = currentRoundDamageData.visualUnitInitialCount[antiOpponentIndex, i];
						var proportionOfEnemyUnitsFiring = actuallyDamagingUnitCount / enemyVisualUnitCount;
						visualEnemyLosses += proportionOfEnemyUnitsFiring * currentRoundDamageData.reportKillsCount[antiOpponentIndex, i, troopTypeIndex];
					}
				}
				return (int)(realUnitCount - visualEnemyLosses);
		}

		throw new InvalidOperationException("Unknown phase " + this.currentPhase);
	}

	/// <summary>
	/// Adds the unit to the flat list, to the list for its side and to the index by side and troop
	/// type. It also subscribes to the unit's events, so UnregisterUnit must reverse all of this.
	/// </summary>
	public void RegisterUnit(GroundBattleUnit unit)
	{
		this.units.Add(unit);

		var unitsByOpponentList = (List<GroundBattleUnit>)null;
		int opponentIndex = (int)unit.Opponent;
		if (!this.unitsByOpponent.TryGetValue(opponentIndex, out unitsByOpponentList))
		{
			unitsByOpponentList = new List<GroundBattleUnit>();
			this.unitsByOpponent.Add(opponentIndex, unitsByOpponentList);
		}
		this.unitsByOpponent[opponentIndex].Add(unit);

		var indexedUnitsByOpponent = (Dictionary<int, List<GroundBattleUnit>>)null;
		if (!this.indexedUnits.TryGetValue(opponentIndex, out indexedUnitsByOpponent))
		{
			indexedUnitsByOpponent = new Dictionary<int, List<GroundBattleUnit>>();
			this.indexedUnits.Add(opponentIndex, indexedUnitsByOpponent);
		}

		var troopTypeUnitList = (List<GroundBattleUnit>)null;
		// The index uses the config's troop type, while the per-round tables elsewhere index by
		// unit.TroopType.
		int troopTypeIndex = (int)unit.Config.TroopType;
		if (!indexedUnitsByOpponent.TryGetValue(troopTypeIndex, out troopTypeUnitList))
		{
			troopTypeUnitList = new List<GroundBattleUnit>();
			indexedUnitsByOpponent.Add(troopTypeIndex, troopTypeUnitList);
		}

		unit.OnUnitHit += this.GroundBattleUnit_OnUnitHit;
		unit.OnUnitWounded += this.GroundBattleUnit_OnUnitWounded;
		unit.OnUnitFirstFire += this.GroundBattleUnit_OnUnitFirstFire;

		troopTypeUnitList.Add(unit);
	}

	/// <summary>
	/// Removes the unit's kill links first, so no other unit keeps a victim or killer that has left
	/// the battle, then reverses each step of RegisterUnit.
	/// </summary>
	public void UnregisterUnit(GroundBattleUnit unit)
	{
		unit.VisualKiller = null;
		unit.VisualVictims.Clear();
		
		unit.OnUnitHit -= this.GroundBattleUnit_OnUnitHit;
		unit.OnUnitWounded -= this.GroundBattleUnit_OnUnitWounded;
		unit.OnUnitFirstFire -= this.GroundBattleUnit_OnUnitFirstFire;

		this.units.Remove(unit);

		int opponentIndex = (int)unit.Opponent;
		if (this.unitsByOpponent.ContainsKey(opponentIndex))
		{
			this.unitsByOpponent[opponentIndex].Remove(unit);
		}
		else
		{
			View.LogError("[GroundBattle] trying to unregister invalid unit {0} (opponentIndex:{1})", unit, opponentIndex);
		}
		
		int troopTypeIndex = (int)unit.Config.TroopType;
		if (indexedUnits[opponentIndex].ContainsKey(troopTypeIndex))
		{
			indexedUnits[opponentIndex][troopTypeIndex].Remove(unit);
		}
		else
		{
			View.LogError("[GroundBattle] trying to unregister invalid unit {0} (troopTypeIndex:{1})", unit, troopTypeIndex);
		}
	}

	/// <summary>
	/// Linear scan of every config that returns the first one matching both troop type and
	/// affinity. It logs a warning and returns null when none matches, which SpawnPhase treats as
	/// an affinity without this troop type.
	/// </summary>
	public GroundBattleUnitConfig GetUnitConfig(GroundBattleTroopType troopType, StaticString affinity)
	{
		var configEnumerator = UnitConfigDatabase.GetEnumerator();
		var unitConfig = (GroundBattleUnitConfig)null;
		while (configEnumerator.MoveNext())
		{
			unitConfig = configEnumerator.Current;
			if (unitConfig.TroopType == troopType && (StaticString)unitConfig.Affinity == affinity)
			{
				return unitConfig;
			}
		}

		Diagnostics.LogWarning("Unable to find {0} {1} unit config!", troopType, affinity);
		return null;
	}

	/// <summary>
	/// Mirrors the slot position and the attack move in x for the non-local side, so the two sides
	/// face each other across x = 0. The unit is then taken from the pool under unitContainer and
	/// initialized.
	/// </summary>
	private void SpawnUnit(GroundBattleOpponent opponent, GroundBattleTroopType troopType, StaticString affinity, Vector3 position, Vector3 attackMove)
	{
		GroundBattleUnitConfig unitConfig = this.GetUnitConfig(troopType, affinity);

		float deltaX = (opponent == this.LocalOpponent ? 1 : -1);
		position.x *= deltaX;
		attackMove.x *= deltaX;

		var gameObjectPoolManager = Services.GetService<IGameObjectPoolService>();
		GameObject unitPrefab = gameObjectPoolManager.Instantiate(this.unitPrefab, position, Quaternion.identity, this.unitContainer, true);
		GroundBattleUnit unit = unitPrefab.GetComponent<GroundBattleUnit>();
		unit.Init(opponent, unitConfig, attackMove);
	}

	private void GroundBattleUnit_OnUnitWounded(object sender, EventArgs e)
	{
	}

	/// <summary>
	/// The count it increments is read by GetAliveReportUnitCount. It relies on ComputeDamageData
	/// having created currentRoundDamageData, so units must not fire before the first round is
	/// prepared.
	/// </summary>
	private void GroundBattleUnit_OnUnitFirstFire(object sender, EventArgs e)
	{
		var unit = sender as GroundBattleUnit;
		Game.AssertNotNull(unit);
		currentRoundDamageData.visualUnitHavingFiredCount[(int)unit.Opponent, (int)unit.TroopType] += 1;
		if (OnUnitAttack != null)
		{
			OnUnitAttack(sender, e);
		}
	}

	/// <summary>
	/// The flag keeps OnRoundFirstUnitHit to one call per round. RunRound clears it.
	/// </summary>
	private void GroundBattleUnit_OnUnitHit(object sender, EventArgs e)
	{
		if (!roundFirstUnitWasHit)
		{
			roundFirstUnitWasHit = true;

			// Trigger audio cue
			if (OnRoundFirstUnitHit != null)
			{
				OnRoundFirstUnitHit(sender, e);
			}
		}
	}

	private void SetCurrentPhase(PhaseType phase)
	{
		if (this.currentPhase != phase)
		{
			Diagnostics.Log("{0}: {1}", Time.time, phase.ToString());

			this.currentPhase = phase;

			if (this.OnPhaseChanged != null)
			{
				this.OnPhaseChanged(this, new EventArgs());
			}
		}
	}

	private void OnTimeScaleChanged()
	{
		for (int i = 0; i < this.units.Count; i++)
		{
			this.units[i].OnTimeScaleChanged();
		}
	}

	/// <summary>
	/// Orders units by their current number of victims, fewest first, for the killer rotation in
	/// AssignVictims.
	/// </summary>
	private int CompareGroundBattleUnitByKillCount(GroundBattleUnit unit1, GroundBattleUnit unit2)
	{
		return unit1.VisualVictims.Count.CompareTo(unit2.VisualVictims.Count);
	}

	#endregion
}
