/*
 * Builds the notification shown when a minor empire is first met. It pairs the shared minor-empire
 * data with a witness component that tells how and where the meeting happened. The witness drives
 * both the location button and a suffix on the description key. A destroyed witness system or
 * fleet disables the location.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class NotificationMinorEmpireMet : NotificationMinorEmpireCommon
{
	public NotificationMinorEmpireMet()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<MinorEmpireMetNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
		base.AddLifeIfTurnIsPending();
	}
	public override bool HasLocation
	{
		get
		{
			// No location when there is no witness or it reports none. A destroyed colonized
			// system or fleet also gives none. Witnesses of any other type pass.
			if (this.witnessComponent == null || !this.witnessComponent.HasLocation())
			{
				return false;
			}
			ColonizedStarSystem colonizedStarSystem = this.witnessComponent.Witness as ColonizedStarSystem;
			if (colonizedStarSystem != null && colonizedStarSystem.Destroyed)
			{
				return false;
			}
			Fleet fleet = this.witnessComponent.Witness as Fleet;
			return fleet == null || !fleet.IsDestroyed;
		}
	}
	public override void RegisterComponents()
	{
		base.RegisterComponents();
		this.witnessComponent = this.RegisterComponent<NotificationComponentWitness>();
	}
	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventMinorEmpireMet eventMinorEmpireMet = gameEvent as EventMinorEmpireMet;
		if (eventMinorEmpireMet == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// The "as" cast gives null for a non-minor empire, which the base initializer's assertion
		// then reports.
		base.InitializeMinorEmpire(eventMinorEmpireMet.EmpireWhoHasBeenSeen as MinorEmpire);
		return true;
	}
	public override string GetTitle()
	{
		return Gui.Localize(base.GetTitle(), new object[]
		{
			Gui.GetLocalizedTitle(this.MinorEmpire.Faction.MajorPopulationAffinity.Affinity, false)
		});
	}
	public override string GetDescription()
	{
		string descriptionKey = base.GetDescription();
		string witnessArgument = string.Empty;
		string empireTitle = Gui.GetLocalizedTitle(this.MinorEmpire.Faction.MajorPopulationAffinity.Affinity, false);
		if (this.witnessComponent != null)
		{
			// The witness appends a type suffix to the key and may return an extra argument. For
			// example, key "K" becomes "K" plus the witness suffix.
			descriptionKey += this.witnessComponent.BuildWitnessTypeSuffixe(out witnessArgument);
		}
		// A second argument is passed only when the witness returned a non-empty one; otherwise
		// the key gets the empire title alone.
		if (!string.IsNullOrEmpty(witnessArgument))
		{
			return Gui.Localize(descriptionKey, new object[]
			{
				empireTitle,
				witnessArgument
			});
		}
		return Gui.Localize(descriptionKey, new object[]
		{
			empireTitle
		});
	}
	public override void ShowLocation()
	{
		// Rechecks HasLocation so that a witness destroyed since the notification appeared is not
		// focused.
		if (this.witnessComponent == null || !this.HasLocation)
		{
			return;
		}
		this.witnessComponent.ShowLocation();
	}
	private NotificationComponentWitness witnessComponent;
}
