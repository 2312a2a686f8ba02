using System;

/// <summary>
/// Tells that the AI client went from one state to another.
/// </summary>
public class AIClientStateChangedEventArgs : EventArgs
{
	public AIClientStateChangedEventArgs(AIClientState oldState, AIClientState newState)
	{
		this.OldState = oldState;
		this.NewState = newState;
	}

	public AIClientState OldState { get; private set; }

	public AIClientState NewState { get; private set; }
}
