using System;
using System.ComponentModel;
using Cyrotor.Unity.Game;

/// <summary>
/// A ground battle added to or removed from the ground battle repository.
/// </summary>
public class GroundBattleRepositoryChangeEventArgs : EventArgs
{
	public GroundBattleRepositoryChangeEventArgs(CollectionChangeAction action, GameEntityGUID groundBattleGUID)
	{
		this.Action = action;
		this.GroundBattleGUID = groundBattleGUID;
	}

	public CollectionChangeAction Action { get; private set; }

	public GameEntityGUID GroundBattleGUID { get; private set; }
}
