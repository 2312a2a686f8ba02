using System.Collections;

/// <summary>
/// Screen shown at the end of the game with its summary: its scores panel shows each empire's score
/// and the graphs of the turns played.
/// </summary>
public class VictoryScreen : GuiScreen
{
	public VictoryScreenScoresPanel ScoresPanel;

	private bool scoresPanelBound;

	public EndGameSummary EndGameSummary { get; private set; }

	// The screen opens on the summary it is given.
	public void Bind(EndGameSummary endGameSummary)
	{
		this.EndGameSummary = endGameSummary;
		if (endGameSummary != null)
		{
			Gui.GuiService.ShowWindow(this, false);
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.ScoresPanel.OnLoad();
	}

	protected override void Unload()
	{
		this.ScoresPanel.OnUnload();
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.UnbindScoresPanel();
		if (this.EndGameSummary == null)
		{
			return;
		}
		this.ScoresPanel.Bind(this.EndGameSummary, Gui.GetGuiElement(this.GetType().ToString()) as VictoryScreenGuiElement);
		this.scoresPanelBound = true;
		this.ScoresPanel.Show();
	}

	protected override void OnEndHide()
	{
		this.UnbindScoresPanel();
		base.OnEndHide();
	}

	private void UnbindScoresPanel()
	{
		if (this.scoresPanelBound)
		{
			this.ScoresPanel.Hide();
			this.ScoresPanel.Unbind();
			this.scoresPanelBound = false;
		}
	}
}
