/*
 * Builds an information notification for a minor empire razed by an attacker. It binds only when
 * the event marks the minor empire as known. The attacker becomes the owner empire, whose leader
 * name fills the title and the last description argument.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class NotificationMinorEmpireRazed : NotificationMinorEmpireWithOwnerCommon
{
	public NotificationMinorEmpireRazed()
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
		EventMinorEmpireRazed eventMinorEmpireRazed = gameEvent as EventMinorEmpireRazed;
		if (eventMinorEmpireRazed == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// A razing the player never knew about yields no notification.
		if (!eventMinorEmpireRazed.EmpireWasKnown)
		{
			return false;
		}
		this.InitializeMinorEmpire(eventMinorEmpireRazed.MinorEmpire);
		// The attacker is stored through the owner slot shared with the other minor-empire
		// notifications.
		this.InitializeOwnerEmpire(eventMinorEmpireRazed.Attacker);
		return true;
	}
	public override string GetTitle()
	{
		return Gui.Localize(base.GetTitle(), new object[]
		{
			base.GuiOwnerEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle")
		});
	}
	public override string GetDescription()
	{
		// Description arguments: {0} the minor empire's affinity title, {1} its home system name,
		// {2} the attacker's leader name.
		return Gui.Localize(base.GetDescription(), new object[]
		{
			Gui.GetLocalizedTitle(this.MinorEmpire.Faction.MajorPopulationAffinity.Affinity, false),
			Gui.Localize(this.HomeSystem.LocalizedName),
			base.GuiOwnerEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle")
		});
	}
}
