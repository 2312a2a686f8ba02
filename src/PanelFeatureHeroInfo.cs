/*
 * Binds a hero card to a GuiHero target and refreshes it; any other target, or null, fails.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureHeroInfo : GuiPanelFeature
{
    public HeroDetailedCard Card;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
        }
        else
        {
            GuiHero guiHero = this.target as GuiHero;
            if (guiHero == null)
            {
                this.FailAndHide("Target '{0}' is not a GuiHero.", new object[]
                {
                    this.target
                });
            }
            else
            {
                this.Card.Bind(guiHero, false, false);
                // The card is refreshed right after binding, so it draws the hero's current data.
                this.Card.Refresh();
            }
        }
    }

    protected override void FailAndHide(string format, params object[] args)
    {
        // The card is unbound before base failure handling, so it does not keep displaying an
        // earlier hero.
        this.Card.Unbind();
        base.FailAndHide(format, args);
    }
}
