using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle view of one encounter: its state, its clock, its groups and the view entities by
/// encounter GUID.
/// </summary>
public class GalaxyEncounter : MonoBehaviour, IGalaxyEncounterEntityRepository
{
	// The highest replay speed factor a player may ask for.
	public const float MaximumSpeedScale = 4f;

	// Set by test automation so that battles go on without waiting for the player.
	public static bool DoNotWaitForPlayerInput;

	private readonly Dictionary<GameEntityGUID, IGalaxyEncounterEntity> entities = new Dictionary<GameEntityGUID, IGalaxyEncounterEntity>();

	private readonly List<GalaxyEncounterGroup> groups = new List<GalaxyEncounterGroup>();

	private int postExecutionWatchEmpireIndex = -1;

	public enum GalaxyEncounterState
	{
		None,
		Loading,
		LoadingWaitForPlayer,
		PrepareRunning,
		Running,
		PostExecution,
		Finished,
	}

	public event EventHandler<GalaxyEncounterStateChangedEventArgs> StateChanged;

	// The battle the player is watching, if any.
	public static GalaxyEncounter CurrentManualGalaxyEncounter { get; private set; }

	public Encounter Encounter { get; private set; }

	public GalaxyEncounterState State { get; private set; }

	public double CurrentTime { get; private set; }

	// The free camera of the arena shown.
	public EncounterFreeCameraController CameraFPSController
	{
		get
		{
			return this.GetComponentInChildren<EncounterFreeCameraController>();
		}
	}

	public List<GalaxyEncounterGroup> Groups
	{
		get
		{
			return this.groups;
		}
	}

	// The empire whose report is watched after the battle (-1 when none).
	public int PostExecutionWatchEmpireIndex
	{
		get
		{
			return this.postExecutionWatchEmpireIndex;
		}
	}

	public void Register(IGalaxyEncounterEntity entity)
	{
		this.entities[entity.EncounterEntityGUID] = entity;
	}

	public bool TryGetValue(GameEntityGUID encounterEntityGUID, out IGalaxyEncounterEntity entity)
	{
		return this.entities.TryGetValue(encounterEntityGUID, out entity);
	}

	public void StartPostExecutionWatch(int empireIndex, Encounter encounter)
	{
		this.Encounter = encounter;
		this.postExecutionWatchEmpireIndex = empireIndex;
		GalaxyEncounter.CurrentManualGalaxyEncounter = this;
		this.SetState(GalaxyEncounterState.PostExecution);
	}

	private void SetState(GalaxyEncounterState state)
	{
		if (this.State == state)
		{
			return;
		}
		GalaxyEncounterState previousState = this.State;
		this.State = state;
		if (this.StateChanged != null)
		{
			this.StateChanged(this, new GalaxyEncounterStateChangedEventArgs(previousState, state));
		}
	}
}
