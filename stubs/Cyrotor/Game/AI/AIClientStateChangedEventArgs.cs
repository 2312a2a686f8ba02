// Stand-in for the AI module's notification of an AI client state change.
namespace Cyrotor.Unity.AI
{
	using System;

	public class AIClientStateChangedEventArgs : EventArgs
	{
		public AIClientStateChangedEventArgs(AIClientState oldState, AIClientState newState)
		{
			this.OldState = oldState;
			this.NewState = newState;
		}

		public AIClientState NewState { get; private set; }

		public AIClientState OldState { get; private set; }
	}
}
