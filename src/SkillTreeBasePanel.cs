/// <summary>
/// Shows a hero's skill trees; skills can be picked only when changes are allowed.
/// </summary>
public class SkillTreeBasePanel : GuiPanel
{
	public GuiHero GuiHero { get; private set; }

	public bool AllowChanges { get; private set; }

	public void Bind(GuiHero guiHero, bool allowChanges)
	{
		this.GuiHero = guiHero;
		this.AllowChanges = allowChanges;
		this.Dirty = true;
	}

	public void Unbind()
	{
		this.GuiHero = null;
		this.AllowChanges = false;
	}
}
