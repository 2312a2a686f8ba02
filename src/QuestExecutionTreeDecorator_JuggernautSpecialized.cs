/*
 * Filters an empire's juggernaut-specialization events by specialization type and, optionally, by
 * a set of target ships. Initialize binds the optional ship list to its quest variable. Execute
 * returns Running when the event's type or ship does not match, and Success otherwise.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_JuggernautSpecialized : QuestExecutionTreeDecorator_EmpireEvent<EventJuggernautSpecialized>
{
	/// <summary>
	/// None acts as a wildcard, so with it any specialization passes. The value is serialized as an
	/// attribute named SpecializationType.
	/// </summary>
	[XmlAttribute(Type = typeof(QuestInputArgument), AttributeName = "Specialization")]
	[DefaultValue(EventJuggernautSpecialized.SpecializationType.None)]
	public EventJuggernautSpecialized.SpecializationType Type
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Ships")]
	[DefaultValue(null)]
	public QuestInputArgument TargetShips
	{
		get;
		set;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		Type = serializer.SerializeAttribute("SpecializationType", Type);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The ship list is stored under the element name TargetShip.
		TargetShips = serializer.SerializeElement("TargetShip", TargetShips);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (TargetShips != null)
		{
			TargetShips = new QuestInputArgument(TargetShips.VarName, context.RetrieveQuestVariableByName(TargetShips.VarName));
			if (!TargetShips.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventJuggernautSpecialized e)
	{
		Ship ship = e.Ship;
		Game.AssertNotNull(ship);
		if (Type != EventJuggernautSpecialized.SpecializationType.None && e.Type != Type)
		{
			return QuestExecutionState.Running;
		}
		if (TargetShips != null)
		{
			// The variable must hold an enumerable of ships, and the event's ship must be one of
			// them by reference. An empty list matches no ship, so the node stays Running.
			if (!TargetShips.TryGetEnumerableValue<Ship>(out var input))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Ships !", context.QuestDefinition.Name, GetType().ToString());
				return QuestExecutionState.Running;
			}
			bool isTargetShip = false;
			foreach (Ship targetShip in input)
			{
				if (targetShip == ship)
				{
					isTargetShip = true;
					break;
				}
			}
			if (!isTargetShip)
			{
				return QuestExecutionState.Running;
			}
		}
		return QuestExecutionState.Success;
	}
}
