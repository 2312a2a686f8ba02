/// <summary>
/// Screen shown at the end of the game with its summary.
/// </summary>
public class VictoryScreen : GuiScreen
{
	public EndGameSummary EndGameSummary { get; private set; }

	public void Bind(EndGameSummary endGameSummary)
	{
		this.EndGameSummary = endGameSummary;
	}
}
