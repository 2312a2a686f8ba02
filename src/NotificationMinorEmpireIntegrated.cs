/*
 * Builds an information notification for a minor empire that has been integrated. Bind records the
 * integrated empire, and the description names its affinity ({0}) and home system ({1}).
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
public class NotificationMinorEmpireIntegrated : NotificationMinorEmpireCommon
{
	public NotificationMinorEmpireIntegrated()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
	}
	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventMinorEmpireIntegrated eventMinorEmpireIntegrated = gameEvent as EventMinorEmpireIntegrated;
		if (eventMinorEmpireIntegrated == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Fills the minor empire, its GUI wrapper and home system from the event; the shared base
		// class asserts that each is present.
		this.InitializeMinorEmpire(eventMinorEmpireIntegrated.IntegratedMinorEmpire);
		return true;
	}
	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), new object[]
		{
			Gui.GetLocalizedTitle(this.MinorEmpire.Faction.MajorPopulationAffinity.Affinity, false),
			Gui.Localize(this.HomeSystem.LocalizedName)
		});
	}
}
