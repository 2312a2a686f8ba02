// Stand-in for the AI module's service: the AI state, its locking, the execution mode of each empire and the gains it sees in an element.
namespace Cyrotor.Unity.AI
{
	using System;
	using Cyrotor.AI.Common;
	using Cyrotor.AI.Common.DataStructure;
	using Cyrotor.Unity.Framework;

	public interface IAIService : IService
	{
		event EventHandler<AIPlayerExecutionModeChangedEventArgs> AIPlayerExecutionModeChanged;

		AIState CurrentState { get; }

		AIState[] OldStates { get; }

		void AskToFinishTheTurn();

		void ChangeAIClientState(AIClientState newState);

		GainsSnapshot ComputeGains(object elementToEvaluate, GainsSnapshot gains = null);

		AIPlayerExecutionMode GetAIPlayerExecutionMode(int empireIndex);

		void LockAICurrentState();

		void TestOnly_PostToAI(Cyrotor.AI.Common.IO.Message message);

		void UnlockAICurrentState();
	}
}
