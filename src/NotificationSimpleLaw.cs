/*
 * Notification shown in the law window when a law is activated, with no map location. Bind keeps
 * only the law definition's name, which SerializeElements saves. The Law property turns that name
 * into a GuiLaw on first use and caches it. The description is the base text formatted with the
 * law title, and Senate reads the player empire's senate on each access.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationSimpleLaw : GuiNotification
{
	private GuiLaw guiLaw;

	private StaticString lawName;

	public Senate Senate
	{
		get
		{
			DepartmentOfDomesticAffairs agency = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
			Gui.AssertNotNull(agency);
			return agency.Senate;
		}
	}

	public GuiLaw Law
	{
		get
		{
			// Cached after the first lookup; a later change of lawName does not refresh it.
			if (guiLaw == null)
			{
				guiLaw = Gui.GuiWrapperProviderService.GetGuiLaw(lawName);
			}
			return guiLaw;
		}
	}

	public override bool HasLocation => false;

	public NotificationSimpleLaw()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<LawBaseNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventLawActivated eventLawActivated = gameEvent as EventLawActivated;
		if (eventLawActivated == null)
		{
			global::Game.LogError("NotificationSimpleLaw expected an EventForcedLawActivated. Got a {0}", gameEvent.GetType());
			return false;
		}
		lawName = eventLawActivated.LawDefinition.Name;
		return true;
	}

	public override string GetTitle()
	{
		return base.GetTitle();
	}

	public override string GetDescription()
	{
		return global::Gui.Localize(base.GetDescription(), Law.Title);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		lawName = serializer.SerializeElement<StaticString>("LawDefinitionName", lawName);
	}
}
