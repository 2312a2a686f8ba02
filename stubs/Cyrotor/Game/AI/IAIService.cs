// Stand-in for the AI module's service: the AI state, its locking and the execution mode of each empire.
namespace Cyrotor.Unity.AI
{
	using System;
	using Cyrotor.AI.Common;
	using Cyrotor.Unity.Framework;

	public interface IAIService : IService
	{
		event EventHandler<AIPlayerExecutionModeChangedEventArgs> AIPlayerExecutionModeChanged;

		AIState CurrentState { get; }

		AIState[] OldStates { get; }

		void AskToFinishTheTurn();

		void ChangeAIClientState(AIClientState newState);

		AIPlayerExecutionMode GetAIPlayerExecutionMode(int empireIndex);

		void LockAICurrentState();

		void TestOnly_PostToAI(Cyrotor.AI.Common.IO.Message message);

		void UnlockAICurrentState();
	}
}
