// The game's line of one hero class mastery on the hero mastery panel.
using Cyrotor;

public class HeroMasteryLine : GuiBehaviour
{
	public GuiHero GuiHero { get; private set; }

	public StaticString MasteryName { get; private set; }

	public void Bind(GuiHero guiHero, StaticString masteryName)
	{
		this.GuiHero = guiHero;
		this.MasteryName = masteryName;
	}

	public void Unbind()
	{
		this.GuiHero = null;
		this.MasteryName = null;
	}

	public void Refresh()
	{
	}
}
