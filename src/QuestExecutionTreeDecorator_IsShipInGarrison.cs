/*
 * Checks, whenever a garrison's composition changes, whether a watched ship is still in a watched
 * garrison. The garrison and ship arguments are both required and are bound in Initialize. Execute
 * ignores changes to other garrisons by returning Running, returns Failure when the ship is
 * missing from the watched garrison, and returns Success otherwise.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_IsShipInGarrison : QuestExecutionTreeDecorator<EventGarrisonCompositionChanged>
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Garrison")]
	public QuestInputArgument Garrison
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Ship")]
	public QuestInputArgument Ship
	{
		get;
		set;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The garrison is serialized under the element name Garrisons, while its XML element name
		// is Input_Garrison.
		Garrison = serializer.SerializeElement("Garrisons", Garrison);
		Ship = serializer.SerializeElement("Ship", Ship);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		Garrison = new QuestInputArgument(Garrison.VarName, context.RetrieveQuestVariableByName(Garrison.VarName));
		Ship = new QuestInputArgument(Ship.VarName, context.RetrieveQuestVariableByName(Ship.VarName));
		if (Garrison.IsValid)
		{
			return Ship.IsValid;
		}
		return false;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventGarrisonCompositionChanged e)
	{
		if (!Garrison.TryGetValue<Garrison>(out var watchedGarrison))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid garrison !", context.QuestDefinition.Name, GetType().ToString());
		}
		if (!Ship.TryGetValue<Ship>(out var watchedShip))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid ship !", context.QuestDefinition.Name, GetType().ToString());
		}
		if (e.Garrison != watchedGarrison)
		{
			return QuestExecutionState.Running;
		}
		if (watchedGarrison != null && watchedShip != null)
		{
			bool isShipInGarrison = false;
			// Ships are compared by reference against ShipsIncludingHero, so a hero ship counts as
			// present. When the ship is absent the result is Failure rather than Running.
			foreach (Ship garrisonShip in watchedGarrison.ShipsIncludingHero)
			{
				if (garrisonShip == watchedShip)
				{
					isShipInGarrison = true;
					break;
				}
			}
			if (!isShipInGarrison)
			{
				return QuestExecutionState.Failure;
			}
		}
		return QuestExecutionState.Success;
	}
}
