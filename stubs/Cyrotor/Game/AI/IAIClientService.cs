// Stand-in for the AI module's client-side service: the AI client state and its changes.
namespace Cyrotor.Unity.AI
{
	using System;
	using Cyrotor.Unity.Framework;

	public interface IAIClientService : IService
	{
		event EventHandler<AIClientStateChangedEventArgs> CurrentClientStateChanged;

		AIClientState CurrentClientState { get; }

		void ChangeAIClientState(AIClientState newState);
	}
}
