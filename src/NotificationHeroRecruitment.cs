/*
 * Presents the hero choice of a filled hero-unlock gauge and stays until that choice is recruited.
 * Bind records the choice and the empire index; the index is saved as an attribute and the choice
 * as an element. Load uses the index to find that empire's DepartmentOfEducation and subscribe to
 * its HeroRecruited event. A recruitment that matches both the gauge index and the empire marks
 * the choice processed and dismisses the notification, and Unload detaches the handler.
 */
using System;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class NotificationHeroRecruitment : GuiNotification
{
	private DepartmentOfEducation departmentOfEducation;

	/// <summary>
	/// The player cannot dismiss it until the choice has been processed, unless the auto-dismiss
	/// counter has reached zero or below.
	/// </summary>
	public override bool IsDismissible
	{
		get
		{
			return base.IsDismissible && (ChoiceHasBeenProcessed || base.TurnsBeforeAutoDismiss <= 0);
		}
	}

	public int EmpireIndex
	{
		get;
		private set;
	}

	public DepartmentOfEducation.HeroChoice Choice
	{
		get;
		private set;
	}

	public bool ChoiceHasBeenProcessed
	{
		get;
		private set;
	}

	public NotificationHeroRecruitment()
	{
		NotificationWindow = Gui.GuiService.GetWindow<HeroRecruitmentNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		IGameService service = Services.GetService<IGameService>();
		Game.AssertNotNull(service);
		Game game = service.Game as Game;
		Game.AssertNotNull(game);
		// EmpireIndex comes from Bind or from the save and must be a valid index into
		// game.Empires.
		Gui.Assert(EmpireIndex >= 0 && EmpireIndex < game.Empires.Length, "Invalid EmpireIndex", new object[0]);
		Empire empire = game.Empires[EmpireIndex];
		departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
		// The subscription lasts from Load until Unload, so Unload must run to release the
		// department's reference to this notification.
		departmentOfEducation.HeroRecruited += new EventHandler<HeroRecruitedEventArgs>(DepartmentOfEducation_HeroRecruited);
		return true;
	}

	public override void Unload()
	{
		base.Unload();
		// The null check lets Unload run safely when Load never subscribed, and clearing the field
		// keeps a second Unload from detaching twice.
		if (departmentOfEducation != null)
		{
			departmentOfEducation.HeroRecruited -= new EventHandler<HeroRecruitedEventArgs>(DepartmentOfEducation_HeroRecruited);
			departmentOfEducation = null;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventHeroUnlockGaugeFilled eventHeroUnlockGaugeFilled = gameEvent as EventHeroUnlockGaugeFilled;
		if (eventHeroUnlockGaugeFilled == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		Choice = eventHeroUnlockGaugeFilled.Choice;
		EmpireIndex = eventHeroUnlockGaugeFilled.Empire.Index;
		return true;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		EmpireIndex = serializer.SerializeAttribute("EmpireIndex", EmpireIndex);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		Choice = serializer.SerializeElement("Choice", Choice);
	}

	private void DepartmentOfEducation_HeroRecruited(object sender, HeroRecruitedEventArgs e)
	{
		Gui.AssertNotNull(Choice);
		// Both indices must match, so a recruitment from another gauge or another empire leaves
		// the notification open.
		if (Choice.GaugeIndex == e.GaugeIndex && EmpireIndex == e.EmpireIndex)
		{
			ChoiceHasBeenProcessed = true;
			Dismiss();
		}
	}
}
