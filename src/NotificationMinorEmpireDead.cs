/*
 * Builds an information notification for a minor empire's death. It binds only when the event
 * marks the empire as known. The dead minor empire and the owner empire are recorded, and the
 * owner's leader name fills the title and the last argument of the description.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class NotificationMinorEmpireDead : NotificationMinorEmpireWithOwnerCommon
{
	public NotificationMinorEmpireDead()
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
		EventMinorEmpireDead eventMinorEmpireDead = gameEvent as EventMinorEmpireDead;
		if (eventMinorEmpireDead == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// A death the player never knew about produces no notification.
		if (!eventMinorEmpireDead.EmpireWasKnown)
		{
			return false;
		}
		// The minor empire is initialized first, then the owner taken from the event.
		this.InitializeMinorEmpire(eventMinorEmpireDead.DeadEmpire);
		this.InitializeOwnerEmpire(eventMinorEmpireDead.OwnerEmpire);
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
		// {2} the owner's leader name.
		return Gui.Localize(base.GetDescription(), new object[]
		{
			Gui.GetLocalizedTitle(this.MinorEmpire.Faction.MajorPopulationAffinity.Affinity, false),
			Gui.Localize(this.HomeSystem.LocalizedName),
			base.GuiOwnerEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle")
		});
	}
}
