/*
 * Event data for a battle card holder's Docked event: the holder, whether it docked or left, its
 * role, the other holder, an initial dock position and a match GUID. All of these are set once by
 * the constructor and are read-only from outside.
 */
using System;
using UnityEngine;

/// <summary>
/// Raised by a battle card holder when it docks with another holder or leaves it.
/// </summary>
public class GuiBattleCardHolderDockedEventArgs : EventArgs
{
	public GuiBattleCardHolderDockedEventArgs(IGuiBattleCardHolder holder, bool docked, GuiBattleCardHolderDockingRole role, IGuiBattleCardHolder dockHolder, Vector3 dockInitialPosition, GameEntityGUID matchGUID)
	{
		this.Holder = holder;
		this.Docked = docked;
		this.Role = role;
		this.DockHolder = dockHolder;
		this.DockInitialPosition = dockInitialPosition;
		this.MatchGUID = matchGUID;
	}

	public IGuiBattleCardHolder Holder { get; private set; }

	public bool Docked { get; private set; }

	public GuiBattleCardHolderDockingRole Role { get; private set; }

	public IGuiBattleCardHolder DockHolder { get; private set; }

	public Vector3 DockInitialPosition { get; private set; }

	public GameEntityGUID MatchGUID { get; private set; }
}
