/*
 * Keeps the game's players in a list and announces changes through OnChange. Register and
 * Unregister update the list and then raise the event. Lookups scan in order and return the first
 * match or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

/// <summary>
/// The players of the game, one per empire that has one bound, found by Steam ID or by empire.
/// </summary>
public class PlayerRepository : GameAncillary, IPlayerRepositoryService
{
	private readonly List<Player> players = new List<Player>();

	public event EventHandler<PlayerRepositoryChangeEventArgs> OnChange;

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IPlayerRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IPlayerRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	public void Register(Player player)
	{
		// Null players and players already in the list are ignored, and no event fires for them.
		if (player != null && !this.players.Contains(player))
		{
			this.players.Add(player);
			this.NotifyChange(PlayerRepositoryChangeAction.Change, player);
		}
	}

	public void Unregister(Player player)
	{
		// Removing raises the same Change action as adding, so the action alone does not tell
		// listeners which happened.
		if (this.players.Remove(player))
		{
			this.NotifyChange(PlayerRepositoryChangeAction.Change, player);
		}
	}

	public void NotifyChange(PlayerRepositoryChangeAction action, Player player)
	{
		if (this.OnChange != null)
		{
			this.OnChange(this, new PlayerRepositoryChangeEventArgs(action, player));
		}
	}

	public Player GetPlayerBySteamID(SteamID steamID)
	{
		return this.players.Find(player => player.SteamID == steamID);
	}

	public Player GetPlayerByEmpireIndex(int empireIndex)
	{
		// Players without an empire never match.
		return this.players.Find(player => player.Empire != null && player.Empire.Index == empireIndex);
	}

	public IList<Player> AsReadOnlyList()
	{
		// A read-only wrapper over the live list that reflects later registrations.
		return this.players.AsReadOnly();
	}

	public IEnumerator<Player> GetEnumerator()
	{
		return this.players.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}
}
