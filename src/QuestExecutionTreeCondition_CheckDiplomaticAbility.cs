/*
 * Succeeds when the diplomatic relation one empire's foreign affairs agency holds towards another
 * empire lists an ability of a given name. Initialize binds the three arguments, all required, to
 * their quest variables. Execute reads them in order and fails with a logged error at the first
 * that can't be read, or when the first empire has no foreign affairs agency. The event is not
 * used, so the node gives the same answer under any event.
 */
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

using UnityEngine;

public class QuestExecutionTreeCondition_CheckDiplomaticAbility : QuestExecutionTreeCondition
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_OtherEmpire")]
	public QuestInputArgument OtherEmpire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_DiplomaticAbility")]
	public QuestInputArgument DiplomaticAbility { get; set; }

	public QuestExecutionTreeCondition_CheckDiplomaticAbility()
		: base()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		Empire = serializer.SerializeElement<QuestInputArgument>("Empire", Empire);
		OtherEmpire = serializer.SerializeElement<QuestInputArgument>("OtherEmpire", OtherEmpire);
		DiplomaticAbility = serializer.SerializeElement<QuestInputArgument>("DiplomaticAbility", DiplomaticAbility);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false)
		{
			return false;
		}

		Empire = new QuestInputArgument(Empire.VarName, context.RetrieveQuestVariableByName(Empire.VarName));
		OtherEmpire = new QuestInputArgument(OtherEmpire.VarName, context.RetrieveQuestVariableByName(OtherEmpire.VarName));
		DiplomaticAbility = new QuestInputArgument(DiplomaticAbility.VarName, context.RetrieveQuestVariableByName(DiplomaticAbility.VarName));

		// All three arguments must resolve; none is optional, and each is dereferenced without a
		// null check above.
		return Empire.IsValid && OtherEmpire.IsValid && DiplomaticAbility.IsValid;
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

		string diplomaticAbility = null;
		if (!DiplomaticAbility.TryGetValue<System.String>(out diplomaticAbility))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid DiplomaticRelationName !", new object[]
			{
				context.QuestDefinition.Name,
				GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}

		// The relation is read from the first empire's side, and the assertion requires the agency
		// to hold one for otherEmpire.
		DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(otherEmpire);
		Game.AssertNotNull(diplomaticRelation);

		// Names are compared with string equality, which is exact and case-sensitive; an empty
		// ability list gives Failure.
		for (int i = 0; i < diplomaticRelation.DiplomaticAbilities.Count; i++)
		{
			DiplomaticAbility ability = diplomaticRelation.DiplomaticAbilities[i];
			if (ability.Name == diplomaticAbility)
				return QuestExecutionState.Success;
		}

		return QuestExecutionState.Failure;
	}
}
