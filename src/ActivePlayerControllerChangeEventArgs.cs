/*
 * Event data holding one player controller, set once at construction and read-only afterwards.
 */
using System;

public class ActivePlayerControllerChangeEventArgs : EventArgs
{
	public ActivePlayerControllerChangeEventArgs(PlayerController activePlayerController)
	{
		this.ActivePlayerController = activePlayerController;
	}

	public PlayerController ActivePlayerController { get; private set; }
}
