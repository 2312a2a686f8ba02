using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The ground battles the server runs, by GUID; at most one stands on a star system at a time.
/// </summary>
public class ServerGroundBattleRepository : GameAncillary, IServerGroundBattleRepositoryService
{
	private readonly Dictionary<GameEntityGUID, ServerGroundBattle> serverGroundBattlesByGUID = new Dictionary<GameEntityGUID, ServerGroundBattle>();

	public int ServerGroundBattlesCount
	{
		get
		{
			return this.serverGroundBattlesByGUID.Count;
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IServerGroundBattleRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IServerGroundBattleRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	public void Register(ServerGroundBattle serverGroundBattle)
	{
		if (serverGroundBattle == null)
		{
			throw new ArgumentNullException("serverGroundBattle");
		}
		// Dictionary.Add throws on a duplicate GUID, so a battle cannot be registered twice.
		this.serverGroundBattlesByGUID.Add(serverGroundBattle.GUID, serverGroundBattle);
	}

	public void Unregister(ServerGroundBattle serverGroundBattle)
	{
		if (serverGroundBattle == null)
		{
			return;
		}
		// The battle is not disposed here: RemoveIfFinished and OnReplayAccepted do it themselves.
		this.serverGroundBattlesByGUID.Remove(serverGroundBattle.GUID);
	}

	public bool TryGetValue(GameEntityGUID guid, out ServerGroundBattle serverGroundBattle)
	{
		return this.serverGroundBattlesByGUID.TryGetValue(guid, out serverGroundBattle);
	}

	public ServerGroundBattle GetServerGroundBattleBySystemGUID(GameEntityGUID systemGUID)
	{
		foreach (ServerGroundBattle serverGroundBattle in this.serverGroundBattlesByGUID.Values)
		{
			if (serverGroundBattle.DefenderColonizedStarSystemGUID == systemGUID)
			{
				return serverGroundBattle;
			}
		}
		return null;
	}

	public void ClearFinishedServerGroundBattles()
	{
		// RemoveIfFinished unregisters the battle, so the loop runs over a copy.
		List<ServerGroundBattle> serverGroundBattles = new List<ServerGroundBattle>(this.serverGroundBattlesByGUID.Values);
		for (int index = 0; index < serverGroundBattles.Count; index++)
		{
			serverGroundBattles[index].RemoveIfFinished();
		}
	}

	public IEnumerator<ServerGroundBattle> GetEnumerator()
	{
		return this.serverGroundBattlesByGUID.Values.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	protected override void Releasing()
	{
		base.Releasing();
		foreach (ServerGroundBattle serverGroundBattle in this.serverGroundBattlesByGUID.Values)
		{
			serverGroundBattle.Dispose();
		}
		this.serverGroundBattlesByGUID.Clear();
	}
}
