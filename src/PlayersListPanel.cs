/// <summary>
/// The list of the players of the game, shown beside the end turn button.
/// </summary>
public class PlayersListPanel : GuiPanel
{
	public bool GameCreated { get; private set; }

	public void OnGameCreated()
	{
		this.GameCreated = true;
		this.Dirty = true;
	}

	public void OnGameReleasing()
	{
		this.GameCreated = false;
	}
}
