/// <summary>
/// The chat panel shown during a game.
/// </summary>
public class InGameChatPanel : ChatPanel
{
	public bool GameCreated { get; private set; }

	public void OnGameCreated()
	{
		this.GameCreated = true;
	}

	public void OnGameReleasing()
	{
		this.GameCreated = false;
	}
}
