// Stand-in for the AI module's running AI: no AI assemblies run here, so it only keeps its state and what is posted to it.
namespace Cyrotor.Unity.AI
{
	using System;
	using System.Collections.Generic;
	using Cyrotor.AI.Common;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Game;

	public class AI
	{
		private readonly List<AIState> oldStates = new List<AIState>();

		private readonly List<Cyrotor.AI.Common.IO.Message> postedMessages = new List<Cyrotor.AI.Common.IO.Message>();

		private bool locked;

		public AI(string name)
		{
			this.Name = name;
			this.CurrentState = AIState.None;
		}

		public event EventHandler<AIPlayerExecutionModeChangedEventArgs> AIPlayerExecutionModeChanged;

		public string Name { get; private set; }

		public AIState CurrentState { get; private set; }

		public AIState[] OldStates
		{
			get
			{
				return this.oldStates.ToArray();
			}
		}

		// Nothing is exchanged with an AI module here, so there is never a synchronization pending.
		public bool IsAISynchronizationFinished
		{
			get
			{
				return true;
			}
		}

		public void Load(string[] assemblyPaths, IGameServer gameServer, Cyrotor.Unity.Game.Game game)
		{
			this.ChangeState(AIState.Running);
		}

		// No AI plays here: every empire is left to its player.
		public AIPlayerExecutionMode GetAIPlayerExecutionMode(int empireIndex)
		{
			return AIPlayerExecutionMode.NOT_ACTIVATED;
		}

		public void LockCurrentState()
		{
			this.locked = true;
		}

		public void UnlockCurrentState()
		{
			this.locked = false;
			this.oldStates.Clear();
		}

		public void AskToFinishTheTurn()
		{
			if (!this.locked && this.CurrentState == AIState.Running)
			{
				this.ChangeState(AIState.WaitingForEndTurn);
			}
		}

		public void PostToENFERModule(Cyrotor.AI.Common.IO.Message message)
		{
			this.postedMessages.Add(message);
		}

		public void SaveInArchiveAsync(IArchiveJobData archiveJobData)
		{
			archiveJobData.UpdateProcessedProviders(ArchiveJob.DataProviders.AI);
		}

		public void PlayerRepositoryService_OnChange(EventArgs eventArgs)
		{
		}

		public void Update()
		{
		}

		public void Release()
		{
			this.ChangeState(AIState.Releasing);
			this.postedMessages.Clear();
			this.ChangeState(AIState.None);
		}

		private void ChangeState(AIState state)
		{
			this.oldStates.Add(this.CurrentState);
			this.CurrentState = state;
		}
	}
}
