/*
 * Shows a hero's progress in one skill tree as a points label and a bar whose fill follows the
 * share of levels reached.
 */
using Cyrotor.Unity.Gui;

public class SkillTreeCompletionLine : GuiBehaviour
{
    public AgePrimitiveLabel PointsLabel;
    public AgePrimitiveLabel NameLabel;

    public AgePrimitiveImage Stock;
    public AgeTransform Background;

    public void Refresh(GuiHero guiHero, HeroSkillTreeDefinition skillTree)
    {
        // Without a hero, the current level counts as 0.
        int current = guiHero.Hero != null ? skillTree.GetHeroLevelInTree(guiHero.Hero) : 0;
        int max = skillTree.GetMaximumLevel();

        this.PointsLabel.Text = current + "/" + max;
        this.NameLabel.Text = Gui.GetTitle(skillTree.Name);

        // Level 3 of 12 gives ratio 0.25, so the stock bar gets PercentRight 25 and the background
        // starts at PercentLeft 25.
        float ratio = current * (1f / max);

        this.Stock.AgeTransform.PercentRight = ratio * 100f;
        this.Stock.TintColor = Gui.GetColor(skillTree.Name);

        this.Background.PercentLeft = ratio * 100f;
        this.Background.Visible = ratio < 100f;
    }
}
