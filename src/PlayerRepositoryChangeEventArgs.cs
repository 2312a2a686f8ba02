/*
 * Event data that pairs a player with the repository change affecting it, both fixed when
 * constructed.
 */
using System;

public class PlayerRepositoryChangeEventArgs : EventArgs
{
	public PlayerRepositoryChangeEventArgs(PlayerRepositoryChangeAction action, Player player)
	{
		this.Action = action;
		this.Player = player;
	}

	public PlayerRepositoryChangeAction Action { get; private set; }

	public Player Player { get; private set; }
}
