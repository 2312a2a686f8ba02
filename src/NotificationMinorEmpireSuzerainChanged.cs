/*
 * Builds an information notification when a minor empire gets a new suzerain. Bind accepts only a
 * change to a major empire that differs from the previous owner. The new owner's leader name leads
 * both the title and the description.
 */
using System;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class NotificationMinorEmpireSuzerainChanged : NotificationMinorEmpireWithOwnerCommon
{
	public NotificationMinorEmpireSuzerainChanged()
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
		EventSuzerainChanged eventSuzerainChanged = gameEvent as EventSuzerainChanged;
		if (eventSuzerainChanged == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// A null new owner or a non-major empire owner produces no notification.
		if (eventSuzerainChanged.NewOwner == null || !(eventSuzerainChanged.NewOwner is MajorEmpire))
		{
			return false;
		}
		// A same-owner update is ignored. For example, a previous index of 3 and a new index of 3
		// returns false. A null previous owner, meaning a first suzerain, passes.
		if (eventSuzerainChanged.PreviousOwner != null && eventSuzerainChanged.PreviousOwner.Index == eventSuzerainChanged.NewOwner.Index)
		{
			return false;
		}
		this.InitializeMinorEmpire(eventSuzerainChanged.MinorEmpire);
		// The cast cannot yield null here because the earlier check required a MajorEmpire.
		this.InitializeOwnerEmpire(eventSuzerainChanged.NewOwner as MajorEmpire);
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
		// Argument order differs from the sibling notifications: {0} the owner's leader name, {1}
		// the affinity title, {2} the home system name.
		return Gui.Localize(base.GetDescription(), new object[]
		{
			base.GuiOwnerEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle"),
			Gui.GetLocalizedTitle(this.MinorEmpire.Faction.MajorPopulationAffinity.Affinity, false),
			Gui.Localize(this.HomeSystem.LocalizedName)
		});
	}
}
