using System;

public class ServerGameClientStateChangeEventArgs : EventArgs
{
	public ServerGameClientStateChangeEventArgs(GameClientConnection gameClientConnection)
	{
		this.GameClientConnection = gameClientConnection;
	}

	/// <summary>
	/// The connection whose client entered a new state; its GameClientState names the state.
	/// </summary>
	public GameClientConnection GameClientConnection { get; private set; }
}
