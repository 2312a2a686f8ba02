using System;
using Cyrotor.Unity.Framework;

/// <summary>
/// A state of the game server, with the checks that tell whether every client caught up.
/// </summary>
public abstract class GameServerState : FiniteState
{
	protected GameServerState(GameServer gameServer)
	{
		this.GameServer = gameServer;
	}

	public GameServer GameServer { get; private set; }

	// True once every connected client reports being in the client state T.
	protected bool VerifyGameClientStateSynchronization<T>() where T : GameClientState
	{
		string stateName = typeof(T).FullName;
		foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
		{
			// Clients report their state by assembly-qualified name; only the type name is compared.
			string clientState = gameClientConnection.GameClientState;
			if (string.IsNullOrEmpty(clientState))
			{
				return false;
			}
			int comma = clientState.IndexOf(',');
			if (!clientState.AsSpan(0, (comma < 0) ? clientState.Length : comma).Trim().SequenceEqual(stateName.AsSpan()))
			{
				return false;
			}
		}
		return true;
	}

	// True once every client acknowledged the same, latest order. Clients still connecting are
	// left out when ignorePendingConnections is set.
	protected bool VerifyGameClientOrderProcessingSynchronization(bool ignorePendingConnections)
	{
		bool first = true;
		ulong serial = 0uL;
		foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
		{
			if (ignorePendingConnections && (gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) != GameClientConnectionFlags.Zero)
			{
				continue;
			}
			if (first)
			{
				serial = gameClientConnection.LastAcknowledgedOrderSerial;
				first = false;
			}
			else if (gameClientConnection.LastAcknowledgedOrderSerial != serial)
			{
				return false;
			}
		}
		return true;
	}
}
