/*
 * Hero-update notification for a hero left without an assignment. Once loaded it listens to the
 * hero's OnAssigned event and dismisses itself when the hero is assigned; Unload removes the
 * handler again.
 */
using System;

public class NotificationHeroLeftUnassigned : NotificationHeroUpdate
{
	public NotificationHeroLeftUnassigned()
	{
		NotificationWindow = Gui.GuiService.GetWindow<HeroUpdateNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		// Subscribed only after the base load succeeds, which requires GuiHero to have been
		// resolved.
		base.GuiHero.Hero.OnAssigned += new EventHandler(Hero_OnAssigned);
		return true;
	}

	public override void Unload()
	{
		if (base.GuiHero != null)
		{
			base.GuiHero.Hero.OnAssigned -= new EventHandler(Hero_OnAssigned);
		}
	}

	public override string GetDescription()
	{
        return Gui.Localize(base.GetDescription(), base.GuiHero.Title);
	}

	/// <summary>
	/// Dismisses only when the hero really reports being assigned at the moment the event fires.
	/// </summary>
	private void Hero_OnAssigned(object sender, EventArgs e)
	{
		if (base.GuiHero.IsAssigned)
		{
			Gui.GuiNotificationService.DismissGuiNotification(this, false);
		}
	}
}
