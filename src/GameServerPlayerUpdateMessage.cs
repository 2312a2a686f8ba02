using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;

/// <summary>
/// Tells the clients about a player: joined, left, or in which client state it is.
/// </summary>
public class GameServerPlayerUpdateMessage : GameServerMessage
{
	public GameServerPlayerUpdateMessage() : base(GameServerMessageID.PlayerUpdate)
	{
	}

	public GameServerPlayerUpdateMessage(SteamID steamIDUser, string assemblyQualifiedName, GameServerPlayerUpdateMessage.PlayerAction action) : this()
	{
		this.SteamIDUser = steamIDUser;
		this.AssemblyQualifiedName = assemblyQualifiedName;
		this.Action = action;
	}

	public enum PlayerAction
	{
		None,
		Joined,
		Left,
		StateUpdate,
		// The server posts a client's state under this name (on a state change and to a new connection).
		Add = StateUpdate,
		DisconnectedFromServerState
	}

	public SteamID SteamIDUser { get; private set; }

	public string AssemblyQualifiedName { get; private set; }

	public GameServerPlayerUpdateMessage.PlayerAction Action { get; private set; }

	public string Name { get; set; }

	public int EmpireIndex { get; set; }
}
