/*
 * Compares an empire's diplomatic relation state towards another empire with a named state. Empire
 * is required, while OtherEmpire and DiplomaticRelationState are optional but must be valid once
 * Initialize binds them to their quest variables. With no OtherEmpire, or no state to compare, the
 * node succeeds once the empire and its foreign affairs agency are found.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

using UnityEngine;

public class QuestExecutionTreeCondition_CheckDiplomaticRelation : QuestExecutionTreeCondition
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_OtherEmpire")]
	[DefaultValue(null)]
	public QuestInputArgument OtherEmpire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_DiplomaticRelationState")]
	[DefaultValue(null)]
	public QuestInputArgument DiplomaticRelationState { get; set; }

	public QuestExecutionTreeCondition_CheckDiplomaticRelation()
		: base()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		Empire = serializer.SerializeElement<QuestInputArgument>("Empire", Empire);
		OtherEmpire = serializer.SerializeElement<QuestInputArgument>("OtherEmpire", OtherEmpire);
		DiplomaticRelationState = serializer.SerializeElement<QuestInputArgument>("DiplomaticRelationState", DiplomaticRelationState);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false)
		{
			return false;
		}

		// Empire is rebound without a null check, so this element must be present in the data.
		Empire = new QuestInputArgument(Empire.VarName, context.RetrieveQuestVariableByName(Empire.VarName));
		// A null optional argument skips binding and validation, while one that is present but
		// doesn't resolve fails initialization.
		if (OtherEmpire != null)
		{
			OtherEmpire = new QuestInputArgument(OtherEmpire.VarName, context.RetrieveQuestVariableByName(OtherEmpire.VarName));
			if (!OtherEmpire.IsValid) return false;
		}
		if (DiplomaticRelationState != null)
		{
			DiplomaticRelationState = new QuestInputArgument(DiplomaticRelationState.VarName, context.RetrieveQuestVariableByName(DiplomaticRelationState.VarName));
			if (!DiplomaticRelationState.IsValid) return false;
		}

		return Empire.IsValid;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire = null;
		if (!Empire.TryGetValue<Empire>(out empire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", new object[]
			{
				context.QuestDefinition.Name,
				GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
		if (agency == null)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire (no DepartmentOfForeignAffairs) !", new object[]
			{
				context.QuestDefinition.Name,
				GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		// Without OtherEmpire the relation is never looked up, and the node succeeds below.
		if (OtherEmpire != null)
		{
			Empire otherEmpire = null;
			if (!OtherEmpire.TryGetValue<Empire>(out otherEmpire))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid OtherEmpire !", new object[]
				{
					context.QuestDefinition.Name,
					GetType().ToString()
				});
				return QuestExecutionState.Failure;
			}

			// With OtherEmpire given but no state, only the readability of OtherEmpire is checked.
			if (DiplomaticRelationState != null)
			{
				string diplomaticRelationName = null;
				if (!DiplomaticRelationState.TryGetValue<System.String>(out diplomaticRelationName))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid DiplomaticRelationName !", new object[]
				    {
					    context.QuestDefinition.Name,
					    GetType().ToString()
				    });
					return QuestExecutionState.Failure;
				}

				DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(otherEmpire);
				Game.AssertNotNull(diplomaticRelation);

				// The relation's state name must equal the given string exactly; any other state
				// fails the node.
				if (diplomaticRelation.State.Name != diplomaticRelationName)
					return QuestExecutionState.Failure;
			}
		}

		// Reached when every argument that was given checked out.
		return QuestExecutionState.Success;
	}
}
