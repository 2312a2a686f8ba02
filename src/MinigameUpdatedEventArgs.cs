/*
 * Carries the minigame that changed to MinigamesUpdated handlers.
 */
using System;

public class MinigameUpdatedEventArgs : EventArgs
{
	public MinigameUpdatedEventArgs(Minigame minigame)
	{
		this.Minigame = minigame;
	}

	public Minigame Minigame { get; private set; }
}
