/*
 * Drives the main play phase on the server without a coroutine. Every tick, Run steps encounters,
 * ground battles and effect zones through weak service references resolved in Begin. Once clients
 * reach their finished-turn state, the AI is asked each tick to finish its turn. The server moves
 * to GameServerState_Turn_Finished when clients have processed their orders and the AI is ready.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;

public class GameServerState_Turn_Main : GameServerState<GameServerState_Turn_Main>
{
	private Cyrotor.WeakReference<IAIService> aiService;

	[Ancillary]
	private Cyrotor.WeakReference<IServerEncounterRepositoryService> ServerEncounterRepositoryService { get; set; }

	[Ancillary]
	private Cyrotor.WeakReference<IServerGroundBattleRepositoryService> ServerGroundBattleRepositoryService { get; set; }

	[Ancillary]
	private Cyrotor.WeakReference<IServerEffectZoneService> ServerEffectZoneService { get; set; }

	public GameServerState_Turn_Main(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.aiService = Services.GetServiceWeakRef<IAIService>();
		this.ServerEncounterRepositoryService = Services.GetServiceWeakRef<IServerEncounterRepositoryService>();
		this.ServerGroundBattleRepositoryService = Services.GetServiceWeakRef<IServerGroundBattleRepositoryService>();
		this.ServerEffectZoneService = Services.GetServiceWeakRef<IServerEffectZoneService>();
	}

	public override void Run()
	{
		base.Run();
		this.UpdateEncounters();
		this.UpdateGroundBattles();
		if (this.ServerEffectZoneService.IsAlive)
		{
			this.ServerEffectZoneService.Target.ServerUpdate();
		}
		if (base.VerifyGameClientStateSynchronization<GameClientState_Turn_Finished>())
		{
			if (this.aiService.IsAlive)
			{
				// This call repeats on every tick while clients are in the finished state, not
				// just once.
				this.aiService.Target.AskToFinishTheTurn();
			}
			// Order processing and AI readiness are only checked after clients reach the finished
			// state, so until then neither can end the turn.
			if (base.VerifyGameClientOrderProcessingSynchronization(false) && this.VerifyIfAIIsReadyToEndTheTurn())
			{
				base.GameServer.PostStateChange(typeof(GameServerState_Turn_Finished), new object[0]);
			}
		}
	}

	private bool VerifyIfAIIsReadyToEndTheTurn()
	{
		// A missing AI service counts as ready; otherwise the AI must be in WaitingForEndTurn or
		// None.
		return !this.aiService.IsAlive || this.aiService.Target.CurrentState == AIState.WaitingForEndTurn || this.aiService.Target.CurrentState == AIState.None;
	}

	private void UpdateEncounters()
	{
		if (!this.ServerEncounterRepositoryService.IsAlive)
		{
			return;
		}
		// Enumeration is skipped when the repository reports no encounters, unlike the
		// Turn_Finished version, which always enumerates.
		if (this.ServerEncounterRepositoryService.Target.ServerEncountersCount > 0)
		{
			IEnumerator<ServerEncounter> enumerator = this.ServerEncounterRepositoryService.Target.GetEnumerator();
			while (enumerator.MoveNext())
			{
				ServerEncounter current = enumerator.Current;
				current.Update();
			}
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
}
