using Cyrotor;

/// <summary>
/// The chat panel shown during a game; it takes no input while no game is on.
/// </summary>
public class InGameChatPanel : GuiPanel
{
	public bool GameCreated { get; private set; }

	public bool HandleInput(StaticString inputAction)
	{
		return false;
	}

	public void OnGameCreated()
	{
		this.GameCreated = true;
	}

	public void OnGameReleasing()
	{
		this.GameCreated = false;
	}
}
