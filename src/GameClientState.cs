using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;

/// <summary>
/// A state of the game client. Entering it is reported to the server, which waits on the clients'
/// states to move the turn on.
/// </summary>
public abstract class GameClientState : FiniteState
{
	protected GameClientState(GameClient gameClient)
	{
		this.GameClient = gameClient;
	}

	public GameClient GameClient { get; private set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Message message = new GameClientStateMessage(this.GetType());
		this.GameClient.SendMessageToServer(ref message);
	}
}
