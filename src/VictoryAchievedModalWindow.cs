using Cyrotor;

/// <summary>
/// Announces the victory the player's empire achieved.
/// </summary>
public class VictoryAchievedModalWindow : GuiModalWindow
{
	public AgePrimitiveLabel VictoryTitle;

	public AgePrimitiveLabel VictoryDescription;

	private EndGameSummary endGameSummary;

	public StaticString VictoryType { get; private set; }

	public void Bind(StaticString victoryType)
	{
		this.VictoryType = victoryType;
		if (this.VictoryTitle != null)
		{
			this.VictoryTitle.Text = Gui.GetTitle(victoryType);
		}

		if (this.VictoryDescription != null)
		{
			this.VictoryDescription.Text = Gui.GetLocalizedDescription(victoryType);
		}
	}

	protected override void OnGameReleasing()
	{
		base.OnGameReleasing();
		this.endGameSummary = null;
	}

	// The game has ended: its summary is built once and the score screen shows it.
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		if (this.endGameSummary == null)
		{
			this.endGameSummary = new EndGameSummary(Gui.Game);
		}
		Gui.GuiService.GetWindow<VictoryScreen>(true).Bind(this.endGameSummary);
	}
}
