/// <summary>
/// Hero-update notification whose description fills in the hero's title and the turns left before
/// recovery.
/// </summary>
public class NotificationHeroInjured : NotificationHeroUpdate
{
	public NotificationHeroInjured()
	{
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), base.GuiHero.Title, base.GuiHero.HeroRecoveryTurns);
	}
}
