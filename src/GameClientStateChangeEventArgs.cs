/*
 * Event data that carries the type of a client state that has changed.
 */
using System;

public class GameClientStateChangeEventArgs : EventArgs
{
	public GameClientStateChangeEventArgs(Type gameClientStateType)
	{
		this.GameClientStateType = gameClientStateType;
	}

	public Type GameClientStateType { get; private set; }
}
