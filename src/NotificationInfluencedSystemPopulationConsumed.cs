/*
 * Reports that a population was consumed in an influenced system on a game node. Bind copies the
 * population name, which is saved as an attribute. The description fills the raw template with the
 * node name, the instigator and the population's symbol.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class NotificationInfluencedSystemPopulationConsumed : NotificationOnGameNode
{
	public StaticString PopulationName
	{
		get;
		private set;
	}

	public NotificationInfluencedSystemPopulationConsumed()
	{
		NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventInfluencedSystemPopulationConsumed eventInfluencedSystemPopulationConsumed = gameEvent as EventInfluencedSystemPopulationConsumed;
		if (eventInfluencedSystemPopulationConsumed == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		PopulationName = eventInfluencedSystemPopulationConsumed.PopulationName;
		return true;
	}

	public override string GetDescription()
	{
		// The arguments fill the template in this order: node name, instigator, then the
		// population's symbol string.
		return Gui.Localize(GetRawDescription(), base.GameNode.LocalizedName, InstigatorToString, Gui.GetSymbolString(PopulationName));
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		PopulationName = serializer.SerializeAttribute("PopulationName", PopulationName);
	}
}
