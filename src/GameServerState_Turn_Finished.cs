/*
 * Closes the turn's action phase on the server. Begin resolves weak references to the encounter,
 * ground battle and effect zone services and starts RunAsync. Run steps RunAsync every tick and
 * keeps updating encounters, ground battles and effect zones while it works. RunAsync first runs
 * all empires' finished-turn passes side by side. It then repeats a sync pass (unlock the AI, wait
 * for encounters, ground battles and their outcomes to settle, relock the AI) until no orders are
 * pending, no server encounter is active and the AI is waiting for end of turn or idle.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameServerState_Turn_Finished : GameServerState<GameServerState_Turn_Finished>
{
	private Coroutine coroutine;

	/// <summary>
	/// The update methods test these weak references with IsAlive before using them.
	/// </summary>
	[Ancillary]
	private Cyrotor.WeakReference<IServerEncounterRepositoryService> ServerEncounterRepositoryService { get; set; }

	[Ancillary]
	private Cyrotor.WeakReference<IServerGroundBattleRepositoryService> ServerGroundBattleRepositoryService { get; set; }

	[Ancillary]
	private Cyrotor.WeakReference<IServerEffectZoneService> ServerEffectZoneService { get; set; }

	/// <summary>
	/// Filled and emptied inside WaitForGroundBattlesToEndAsync, where it holds one department per
	/// empire while that method waits for battle outcomes.
	/// </summary>
	private List<DepartmentOfDefense> departmentsOfDefense = new List<DepartmentOfDefense>();

	public GameServerState_Turn_Finished(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		ServerEncounterRepositoryService = Services.GetServiceWeakRef<IServerEncounterRepositoryService>();
		ServerGroundBattleRepositoryService = Services.GetServiceWeakRef<IServerGroundBattleRepositoryService>();
		ServerEffectZoneService = Services.GetServiceWeakRef<IServerEffectZoneService>();
		coroutine = Coroutine.StartCoroutine(RunAsync(), null);
	}

	public override void Run()
	{
		base.Run();
		coroutine.Run();
		if (coroutine.IsFinished)
		{
			GameServer.PostStateChange(typeof(GameServerState_Turn_FinishedAndLocked));
		}
		// These per-tick updates run after the coroutine step, including on the tick that posts
		// the state change.
		UpdateEncounters();
		UpdateGroundBattles();
		if (ServerEffectZoneService.IsAlive)
		{
			ServerEffectZoneService.Target.ServerUpdate();
		}
	}

	private IEnumerator RunAsync()
	{
		List<Coroutine> coroutines = new List<Coroutine>();
		for (int index = 0; index < GameServer.Game.Empires.Length; index++)
		{
			Empire empire = GameServer.Game.Empires[index];
			// Each empire's passes get their own coroutine, so empires proceed side by side.
			// Coroutines already finished when checked right after starting are not tracked.
			Coroutine coroutine = Coroutine.StartCoroutine(empire.DoPasses("GameServerState_Turn_Finished"), null);
			if (!coroutine.IsFinished)
			{
				coroutines.Add(coroutine);
			}
		}
		while (coroutines.Count > 0)
		{
			// Walking backwards lets RemoveAt drop a finished coroutine without skipping another:
			// with three tracked and index 1 finishing, index 0 is still visited next.
			for (int i = coroutines.Count - 1; i >= 0; i--)
			{
				Coroutine coroutine2 = coroutines[i];
				coroutine2.Run();
				if (coroutine2.IsFinished)
				{
					coroutines.RemoveAt(i);
				}
			}
			// One frame passes between rounds, so each tracked coroutine is stepped once per frame
			// until the list is empty.
			yield return null;
		}
		IAIService aiService = Services.GetService<IAIService>();
		int encounterCheckPass = 0;
		do
		{
			// The AI state is unlocked only while encounters and ground battles are waited out,
			// and locked again before the loop condition reads CurrentState.
			aiService.UnlockAICurrentState();
			yield return WaitForEncountersToEndAsync();
			yield return WaitForGroundBattlesToEndAsync();
			yield return Coroutine.WaitForNumberOfFrames(4u);
			yield return null;
			aiService.LockAICurrentState();
			// Builds a log list of the AI's old states; each entry gets a ", " prefix, so states A
			// and B give ", A, B".
			string text = string.Empty;
			for (int i2 = 0; i2 < aiService.OldStates.Length; i2++)
			{
				text = text + ", " + aiService.OldStates[i2];
			}
			GameServer.Log("[GameServerState_Turn_Finished] Encounter Sync Pass#{0} finished. aiService.CurrentState: {1}. aiService.OldState: {2}", new object[]
			{
				encounterCheckPass,
				aiService.CurrentState,
				text
			});
			encounterCheckPass++;
		}
		while (GameServer.HasPendingOrders || ServerEncounterRepositoryService.Target.ActiveServerEncountersCount > 0 || (aiService.CurrentState != AIState.WaitingForEndTurn && aiService.CurrentState != AIState.None));
		GameServer.Log("[GameServerState_Turn_Finished] RunAsync coroutine Finished.", new object[0]);
		yield break;
	}

	private void UpdateEncounters()
	{
		if (!this.ServerEncounterRepositoryService.IsAlive)
		{
			return;
		}
		IEnumerator<ServerEncounter> enumerator = this.ServerEncounterRepositoryService.Target.GetEnumerator();
		while (enumerator.MoveNext())
		{
			ServerEncounter current = enumerator.Current;
			current.Update();
		}
	}

	private void UpdateGroundBattles()
	{
		if (!this.ServerGroundBattleRepositoryService.IsAlive)
		{
			return;
		}
		if (this.ServerGroundBattleRepositoryService.Target.ServerGroundBattlesCount > 0)
		{
			IEnumerator<ServerGroundBattle> enumerator = this.ServerGroundBattleRepositoryService.Target.GetEnumerator();
			while (enumerator.MoveNext())
			{
				ServerGroundBattle current = enumerator.Current;
				current.Update();
			}
		}
	}

	private IEnumerator WaitForEncountersToEndAsync()
	{
		bool allEncountersFinished = false;
		while (!allEncountersFinished)
		{
			allEncountersFinished = true;
			foreach (ServerEncounter serverEncounter in this.ServerEncounterRepositoryService.Target)
			{
				// Null entries are skipped and do not hold up completion.
				if (!(serverEncounter == null))
				{
					Encounter encounter = serverEncounter.GetEncounter();
					if (encounter != null)
					{
						// Only an encounter that is not finished and still in its initial
						// execution holds the wait. The first one found ends the scan, and the
						// check repeats on the next frame.
						if (encounter.State != EncounterState.Finished && encounter.IsInitialExecution)
						{
							allEncountersFinished = false;
							break;
						}
					}
				}
			}
			if (!allEncountersFinished)
			{
				yield return null;
			}
		}
		yield break;
	}

	private IEnumerator WaitForGroundBattlesToEndAsync()
	{
		//Phase 1 - Wait for all ground battles to finish
		bool allGroundBattlesFinished = false;
		while (!allGroundBattlesFinished)
		{
			allGroundBattlesFinished = true;
			foreach (ServerGroundBattle serverGroundBattle in this.ServerGroundBattleRepositoryService.Target)
			{
				if (!(serverGroundBattle == null))
				{
					// A battle counts as settled once it is finished or waiting for the next turn,
					// so battles that carry over do not block this wait.
					if (serverGroundBattle.State != typeof(ServerGroundBattleState_Finished) && serverGroundBattle.State != typeof(ServerGroundBattleState_WaitForNextTurn))
					{
						allGroundBattlesFinished = false;
						break;
					}
				}
			}
			if (!allGroundBattlesFinished)
			{
				yield return null;
			}
		}

		GameServer.Log("[GameServerState_Turn_Finished] GroundBattles are finished.", new object[0]);

		//make list of all Departments Of Defense
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		// Departments are gathered only after every battle has settled, one per empire.
		for (int i = 0; i < game.Empires.Length; i++)
		{
			departmentsOfDefense.Add(game.Empires[i].GetAgency<DepartmentOfDefense>());
		}

		//Phase 2 - Wait for all ground battle outcomes being selected
		bool allOutcomesSelected = false;
		// Checks once per frame until no department reports a pending ground battle outcome.
		while (!allOutcomesSelected)
		{
			allOutcomesSelected = true;
			for (int i = 0; i < departmentsOfDefense.Count; i++)
			{
				if (departmentsOfDefense[i].HasPendingGroundBattleOutcomes)
				{
					allOutcomesSelected = false;
					break;
				}
			}
			if (!allOutcomesSelected)
			{
				yield return null;
			}
		}
		GameServer.Log("[GameServerState_Turn_Finished] GroundBattleOutcomes are selected.", new object[0]);
		// Emptied so the next call, in a later sync pass, starts from an empty list rather than
		// adding every empire again.
		departmentsOfDefense.Clear();
		yield break;
	}
}
