/// <summary>
/// Hero-update notification whose description fills in the hero's title and current level.
/// </summary>
public class NotificationHeroLevelup : NotificationHeroUpdate
{
	public NotificationHeroLevelup()
	{
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), base.GuiHero.Title, base.GuiHero.Level);
	}
}
