/*
 * Waits on the server until the encounter exists and its group leaders have joined, by stepping a
 * coroutine from Run. It then chooses the next state. A simple encounter goes straight to
 * ServerEncounterState_RunSimpleBattle. Any other encounter goes to
 * ServerEncounterState_WaitForContendersState, which waits for every contender to be
 * ReadyForBattle before loading the battle.
 */
using System.Collections;

public class ServerEncounterState_Setup : ServerEncounterState
{
	public ServerEncounterState_Setup(ServerEncounter serverEncounter) : base(serverEncounter)
	{
	}


	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		// The coroutine is only created here. It advances only when Run steps it, so no progress
		// happens between ticks.
		this.waitForEncounterCoroutine = Cyrotor.Coroutine.StartCoroutine(this.WaitForEncounterAsync());
	}


	public override void Run()
	{
		base.Run();

		// The state change is only requested after the coroutine reports that it is finished,
		// which guarantees that GetEncounter returns a non-null encounter below.
		if (!this.waitForEncounterCoroutine.IsFinished)
		{
			this.waitForEncounterCoroutine.Run();
		}
		else
		{
			Encounter encounter = this.ServerEncounter.GetEncounter();
			if (!encounter.IsSimpleEncounter)
			{
				// Wait for players to validate, or for the timeout (AI)
				this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_WaitForContendersState), new object[]
				{
					EncounterContenderState.ReadyForBattle,
					this.setupDurationMax,
					new ServerEncounterState_WaitForContendersState.NextStateRequest(typeof(ServerEncounterState_LoadBattle))
				});
			}
			else
			{
				// Simple battles can be resolved directly from here
				this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_RunSimpleBattle), new object[0]);
			}
		}
	}


	public override void End(bool abort)
	{
		base.End(abort);
		// Dropping the coroutine means a later Begin always starts a fresh wait.
		this.waitForEncounterCoroutine = null;
	}

	private IEnumerator WaitForEncounterAsync()
	{
		Encounter encounter = this.ServerEncounter.GetEncounter();
		// Polls once per step until the encounter is available.
		while (encounter == null)
		{
			yield return null;
			encounter = this.ServerEncounter.GetEncounter();
		}

		yield return this.WaitForEncounterGroupLeadersAsync(encounter);
		yield break;
	}

	private IEnumerator WaitForEncounterGroupLeadersAsync(Encounter encounter)
	{
		// Yields until HaveGroupLeadersJoined returns true. There is no timeout.
		while (!encounter.HaveGroupLeadersJoined())
		{
			yield return null;
		}
		yield break;
	}


	/// <summary>
	/// Passed as the waiting duration. Since the wait state counts down only positive durations, -1
	/// means it waits with no timeout.
	/// </summary>
	private float setupDurationMax = -1f;
	private Cyrotor.Coroutine waitForEncounterCoroutine;
}
