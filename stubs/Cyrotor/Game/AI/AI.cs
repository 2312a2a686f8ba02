// Stand-in for the AI module's running AI: no AI plugin runs here, so it makes no decision; it keeps its state and, as the AI host does, hands its synchronization messages to the game's job each turn and takes the answers.
namespace Cyrotor.Unity.AI
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using Cyrotor.AI.Common;
	using Cyrotor.AI.Common.IO;
	using Cyrotor.AI.Common.IO.Messages;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Game;

	public class AI : IMessageSender
	{
		private readonly Queue<GameStateSyncMessage> pendingMessages = new Queue<GameStateSyncMessage>();

		private PoolableMessageJob<GameStateSyncMessage> synchronizationJob;

		private Cyrotor.Unity.Game.Game game;

		private int synchronizedTurn = -1;

		private bool gameCreated;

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

		public bool IsAISynchronizationFinished
		{
			get
			{
				return this.pendingMessages.Count == 0;
			}
		}

		// The answered synchronization messages, the last first.
		public List<GameStateSyncMessage> Answers { get; } = new List<GameStateSyncMessage>();

		public void Load(string[] assemblyPaths, IGameServer gameServer, Cyrotor.Unity.Game.Game game)
		{
			this.game = game;
			this.synchronizationJob = AI.CreateSynchronizationJob(game);
			IGameService gameService = Services.GetService<IGameService>();
			if (gameService != null)
			{
				gameService.GameChange += this.GameService_GameChange;
			}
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

		// A synchronization message posted to the module is handed to the game like its own.
		public void PostToENFERModule(Cyrotor.AI.Common.IO.Message message)
		{
			this.postedMessages.Add(message);
			// No AI plugin plays here: taking an empire in or out of the AI's hands is all there is to do.
			if (message is ChangePlayerStateMessage)
			{
				message.State = MessageState.Done;
			}

			GameStateSyncMessage syncMessage = message as GameStateSyncMessage;
			if (syncMessage != null)
			{
				this.pendingMessages.Enqueue(syncMessage);
			}
		}

		public void OnMessageProcessed(Cyrotor.AI.Common.IO.Message message)
		{
			GameStateSyncMessage syncMessage = (GameStateSyncMessage)message;
			this.Answers.Insert(0, syncMessage);
			Diagnostics.Log(Diagnostics.Flags.AI, "{0} synchronized: {1}", this.Name, AI.Describe(syncMessage));
		}

		public void SaveInArchiveAsync(IArchiveJobData archiveJobData)
		{
			archiveJobData.UpdateProcessedProviders(ArchiveJob.DataProviders.AI);
		}

		public void PlayerRepositoryService_OnChange(EventArgs eventArgs)
		{
		}

		// Each turn of a created game the AI runs again: it first learns the empires (their GUIDs
		// and types), then the diplomatic terms each major empire could propose.
		public void Update()
		{
			if ((this.CurrentState != AIState.Running && this.CurrentState != AIState.WaitingForEndTurn) || this.synchronizationJob == null)
			{
				return;
			}
			if (this.gameCreated && this.game.Turn != this.synchronizedTurn && !this.locked)
			{
				this.synchronizedTurn = this.game.Turn;
				if (this.CurrentState == AIState.WaitingForEndTurn)
				{
					this.ChangeState(AIState.Running);
				}
				this.pendingMessages.Enqueue(new SynchronizationTypeByGuidMessage { Uri = "/empires", Segments = new[] { "empires" } });
			}
			while (this.pendingMessages.Count > 0)
			{
				GameStateSyncMessage message = this.pendingMessages.Dequeue();
				this.synchronizationJob.Execute(new MessageHolder<GameStateSyncMessage>(message, this));
				SynchronizationTypeByGuidMessage empires = message as SynchronizationTypeByGuidMessage;
				for (int index = 0; empires != null && empires.Uri == "/empires" && index < empires.GameEntityGuid.Count; index++)
				{
					if (empires.GameEntityType[index] == "MajorEmpire")
					{
						this.pendingMessages.Enqueue(new ContextDataSync.SyncDiplomaticTerm { ReferenceGuid = empires.GameEntityGuid[index] });
					}
				}
			}
		}

		public void Release()
		{
			this.ChangeState(AIState.Releasing);
			this.postedMessages.Clear();
			this.pendingMessages.Clear();
			this.synchronizationJob = null;
			IGameService gameService = Services.GetService<IGameService>();
			if (gameService != null)
			{
				gameService.GameChange -= this.GameService_GameChange;
			}
			this.ChangeState(AIState.None);
		}

		// The game's job for synchronization messages is the concrete job over them in the game's
		// assembly; the host gives it the game and its own stream holders and JSON writer.
		private static PoolableMessageJob<GameStateSyncMessage> CreateSynchronizationJob(Cyrotor.Unity.Game.Game game)
		{
			foreach (Type type in game.GetType().Assembly.GetTypes())
			{
				if (type.IsAbstract || !typeof(PoolableMessageJob<GameStateSyncMessage>).IsAssignableFrom(type))
				{
					continue;
				}
				object job = Activator.CreateInstance(type);
				foreach (PropertyInfo property in type.GetProperties())
				{
					if (!property.CanWrite || property.GetValue(job) != null)
					{
						continue;
					}
					if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(Cyrotor.WeakReference<>))
					{
						property.SetValue(job, Activator.CreateInstance(property.PropertyType, game));
					}
					else if (property.PropertyType.GetConstructor(Type.EmptyTypes) != null)
					{
						property.SetValue(job, Activator.CreateInstance(property.PropertyType));
					}
				}
				return (PoolableMessageJob<GameStateSyncMessage>)job;
			}
			Diagnostics.LogError(Diagnostics.Flags.AI, "The game has no synchronization job.");
			return null;
		}

		private static string Describe(GameStateSyncMessage message)
		{
			SynchronizationTypeByGuidMessage byGuid = message as SynchronizationTypeByGuidMessage;
			if (byGuid != null)
			{
				return string.Format("{0} -> {1}", byGuid.Uri, string.Join(", ", byGuid.GameEntityType));
			}
			ContextDataSync.SyncDiplomaticTerm terms = message as ContextDataSync.SyncDiplomaticTerm;
			if (terms != null)
			{
				List<string> described = terms.DiplomaticTerms.ConvertAll(term => string.Format("{0} to #{1} ({2})", term.DiplomaticTermName, term.OtherEmpireIndex, AI.Describe(term.ReferenceProposesAndProvides)));
				return string.Format("diplomatic terms of {0}: {1}", terms.ReferenceGuid, string.Join(", ", described));
			}
			return message.GetType().Name;
		}

		private static string Describe(Cyrotor.AI.Common.DataStructure.CostsSnapshot costs)
		{
			List<string> described = new List<string>();
			for (int index = 0; costs.Costs != null && index < costs.Costs.Length; index++)
			{
				described.Add(string.Format("{0} {1}", costs.Costs[index].ResourceName, costs.Costs[index].Amount));
			}
			return string.Join(" ", described);
		}

		private void GameService_GameChange(object sender, GameChangeEventArgs e)
		{
			if (e.Action == GameChangeAction.GameCreated && e.Game == this.game)
			{
				this.gameCreated = true;
			}
		}

		private void ChangeState(AIState state)
		{
			this.oldStates.Add(this.CurrentState);
			this.CurrentState = state;
		}
	}
}
