using Cyrotor;

/// <summary>
/// Announces the victory the player's empire achieved.
/// </summary>
public class VictoryAchievedModalWindow : GuiModalWindow
{
	public AgePrimitiveLabel VictoryTitle;

	public AgePrimitiveLabel VictoryDescription;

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
}
