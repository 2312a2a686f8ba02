using System.Collections.Generic;

/// <summary>
/// Wraps a minigame team name (its title, colour and image come from its GUI element) and the
/// empires shown as its members.
/// </summary>
public class GuiMinigameTeam : GuiWrapper
{
	public GuiMinigameTeam(string teamName) : base(teamName)
	{
		this.GuiEmpires = new List<GuiEmpire>();
	}

	public List<GuiEmpire> GuiEmpires { get; private set; }
}
