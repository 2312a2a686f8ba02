/*
 * Tooltip wrapper for a hero skill mastery, named after the mastery; it only fixes the tooltip
 * class and category and leaves every other text to the base wrapper.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiHeroSkillMastery : GuiWrapper
{
    #region Constructors (1)

    public GuiHeroSkillMastery(StaticString masteryName) : base(masteryName)
    {
    }

    #endregion Constructors

    #region Properties (2)

    public override string Category
    {
        get
        {
            return "CategoryHeroSkillMastery";
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "HeroSkillMastery";
        }
    }

    #endregion Properties
}
