/// <summary>
/// Hero-update notification whose description fills in the hero's title.
/// </summary>
public class NotificationHeroRecruited : NotificationHeroUpdate
{
	public NotificationHeroRecruited()
	{
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), base.GuiHero.Title);
	}
}
