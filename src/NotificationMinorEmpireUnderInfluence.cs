/*
 * Builds an information notification for a minor empire that has come under a major empire's
 * influence. Bind records the minor empire, then the influencer as owner. The owner's leader name
 * fills the title and the last description argument.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class NotificationMinorEmpireUnderInfluence : NotificationMinorEmpireWithOwnerCommon
{
	public NotificationMinorEmpireUnderInfluence()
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
		EventMinorEmpireUnderInfluence eventMinorEmpireUnderInfluence = gameEvent as EventMinorEmpireUnderInfluence;
		if (eventMinorEmpireUnderInfluence == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Runs before the influencer check, so a Bind that is then rejected has already filled the
		// minor-empire fields.
		this.InitializeMinorEmpire(eventMinorEmpireUnderInfluence.MinorEmpire);
		// An influencer that is not a MajorEmpire cannot be the owner; Bind then returns false.
		MajorEmpire influencer = eventMinorEmpireUnderInfluence.Empire as MajorEmpire;
		if (influencer == null)
		{
			return false;
		}
		this.InitializeOwnerEmpire(influencer);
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
		// {2} the influencer's leader name.
		return Gui.Localize(base.GetDescription(), new object[]
		{
			Gui.GetLocalizedTitle(this.MinorEmpire.Faction.MajorPopulationAffinity.Affinity, false),
			Gui.Localize(this.HomeSystem.LocalizedName),
			base.GuiOwnerEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle")
		});
	}
}
