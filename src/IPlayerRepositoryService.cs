/*
 * Registers, unregisters and enumerates players, and finds one by Steam ID or empire index.
 * AsReadOnlyList gives them as a list. NotifyChange takes a change action and a player, and
 * OnChange carries change event args.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IPlayerRepositoryService : IService, IEnumerable<Player>
{
	event EventHandler<PlayerRepositoryChangeEventArgs> OnChange;

	void Register(Player player);

	void Unregister(Player player);

	void NotifyChange(PlayerRepositoryChangeAction action, Player player);

	Player GetPlayerBySteamID(Cyrotor.Interop.Steamworks.SteamID steamID);

	Player GetPlayerByEmpireIndex(int empireIndex);

	IList<Player> AsReadOnlyList();
}
