// The game's panel SkillTreeEditionPanel.
public class SkillTreeEditionPanel : GuiPanel
{
}
