/*
 * Waits at the start of each turn until some minor empire's relation with a given major empire
 * meets every configured filter. Initialize binds each argument to its quest variable by name, and
 * Execute reads those bound values on each begin-turn event. The candidates are either the one
 * minor empire from Input_MinorEmpire or every minor empire in the current game. Each candidate is
 * checked in turn against the relation state name and the inclusive point bounds. The first
 * candidate that passes every set filter gives Success; if none does, the node stays Running and
 * is checked again on a later turn.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Linq;

// Token: 0x020009BE RID: 2494
public class QuestExecutionTreeDecorator_MinorFactionRelation : QuestExecutionTreeDecorator<EventBeginTurn>
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PlayerEmpire")]
    public QuestInputArgument MajorEmpire { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinorEmpire")]
    [DefaultValue(null)]
    public QuestInputArgument MinorEmpire { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumRelationPoints")]
    [DefaultValue(null)]
    public QuestInputArgument MaximumRelationPoints { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumRelationPoints")]
    [DefaultValue(null)]
    public QuestInputArgument MinimumRelationPoints { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RelationState")]
    [DefaultValue(null)]
    public QuestInputArgument RelationState { get; set; }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // When reading, any initiator filter other than None is replaced by AllEmpires. None is
        // left unchanged, and writing does not touch the value.
        if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Reading && this.QuestInitiatorFilter != QuestInitiatorFilter.None)
        {
            this.QuestInitiatorFilter = QuestInitiatorFilter.AllEmpires;
        }
    }

	// Token: 0x060047B6 RID: 18358 RVA: 0x000F9924 File Offset: 0x000F7B24
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The serializer keys CurrentEmpire and OtherEmpire differ from the XML element names.
		// Saved data is matched by these keys, so renaming them stops existing data from filling
		// these arguments.
		this.MajorEmpire = serializer.SerializeElement<QuestInputArgument>("CurrentEmpire", this.MajorEmpire);
		this.MinorEmpire = serializer.SerializeElement<QuestInputArgument>("OtherEmpire", this.MinorEmpire);
		this.MaximumRelationPoints = serializer.SerializeElement<QuestInputArgument>("MaximumRelationPoints", this.MaximumRelationPoints);
		this.MinimumRelationPoints = serializer.SerializeElement<QuestInputArgument>("MinimumRelationPoints", this.MinimumRelationPoints);
		this.RelationState = serializer.SerializeElement<QuestInputArgument>("RelationState", this.RelationState);
	}

	// Token: 0x060047B7 RID: 18359 RVA: 0x000F99D0 File Offset: 0x000F7BD0
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Each optional argument is rebuilt around the quest variable named by its VarName. An
		// argument left unset stays null and its filter is skipped in Execute, while one that
		// resolves to an invalid argument fails the whole initialization.
		if (this.MaximumRelationPoints != null)
		{
			this.MaximumRelationPoints = new QuestInputArgument(this.MaximumRelationPoints.VarName, context.RetrieveQuestVariableByName(this.MaximumRelationPoints.VarName));
			if (!this.MaximumRelationPoints.IsValid)
			{
				return false;
			}
		}
		if (this.MinimumRelationPoints != null)
		{
			this.MinimumRelationPoints = new QuestInputArgument(this.MinimumRelationPoints.VarName, context.RetrieveQuestVariableByName(this.MinimumRelationPoints.VarName));
			if (!this.MinimumRelationPoints.IsValid)
			{
				return false;
			}
		}
		if (this.RelationState != null)
		{
			this.RelationState = new QuestInputArgument(this.RelationState.VarName, context.RetrieveQuestVariableByName(this.RelationState.VarName));
			if (!this.RelationState.IsValid)
			{
				return false;
			}
		}
		if (this.MinorEmpire != null)
		{
			this.MinorEmpire = new QuestInputArgument(this.MinorEmpire.VarName, context.RetrieveQuestVariableByName(this.MinorEmpire.VarName));
			if (!this.MinorEmpire.IsValid)
			{
				return false;
			}
		}
		// Unlike the others, MajorEmpire is resolved unconditionally, so every configuration must
		// supply Input_PlayerEmpire; its validity becomes the method's result.
		this.MajorEmpire = new QuestInputArgument(this.MajorEmpire.VarName, context.RetrieveQuestVariableByName(this.MajorEmpire.VarName));
		return this.MajorEmpire.IsValid;
	}

	// Token: 0x060047B8 RID: 18360 RVA: 0x000F9AFC File Offset: 0x000F7CFC
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventBeginTurn e)
	{
		MajorEmpire majorEmpire = null;
		Empire[] minorEmpires = null;
		Game.AssertNotNull(this.MajorEmpire);
		// If the major empire cannot be read, the error is logged and the node stays Running
		// rather than failing.
		if (!this.MajorEmpire.TryGetValue<MajorEmpire>(out majorEmpire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid current empire !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Running;
		}
		if (this.MinorEmpire != null)
		{
			// A single-slot array lets the one configured minor empire share the loop below with
			// the all-empires case; TryGetValue writes straight into its first element.
			minorEmpires = new Empire[1];
			if (!this.MinorEmpire.TryGetValue<Empire>(out minorEmpires[0]))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid other empire !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
		}
		else
		{
			IGameService service = Services.GetService<IGameService>();
			Game.AssertNotNull(service);
			Game game = service.Game as Game;
			Game.AssertNotNull(game);
			// With no minor empire given, every minor empire in the game is a candidate, and
			// ToArray takes a snapshot of them for this turn's check.
			minorEmpires = game.EnumerableMinorEmpires.ToArray<MinorEmpire>();
		}
		for (int i = 0; i < minorEmpires.Length; i++)
		{
			Empire empire = minorEmpires[i];
			// The relation is read from the minor empire's side, by asking its foreign affairs
			// agency for its relation toward the major empire.
			DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
			MinorDiplomaticRelation minorDiplomaticRelation = agency.GetDiplomaticRelation(majorEmpire) as MinorDiplomaticRelation;
			Game.AssertNotNull(minorDiplomaticRelation);
			float relationPoints = minorDiplomaticRelation.RelationPoints;
			if (this.RelationState != null)
			{
				string relationStateName = null;
				// If the lookup fails, the error is logged and the node keeps waiting.
				if (!this.RelationState.TryGetValue<string>(out relationStateName))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target relation state type !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
					return QuestExecutionState.Running;
				}
				// A state name mismatch only skips this candidate, whereas the failed lookup above
				// ends the whole check for this turn.
				if (!relationStateName.Equals(minorDiplomaticRelation.State.Name))
				{
					continue;
				}
			}
			if (this.MinimumRelationPoints != null)
			{
				int minimumPoints = 0;
				// If this lookup fails, the error is logged but the check goes on with
				// minimumPoints still 0, so the lower bound becomes 0.
				if (!this.MinimumRelationPoints.TryGetValue<int>(out minimumPoints))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum points type !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
				}
				// Both bounds are inclusive. With a minimum of 10 and a maximum of 50, points of
				// 10 and 50 pass, while 9.5 and 50.5 skip the candidate.
				if (relationPoints < (float)minimumPoints)
				{
					continue;
				}
			}
			if (this.MaximumRelationPoints != null)
			{
				int maximumPoints = 0;
				if (!this.MaximumRelationPoints.TryGetValue<int>(out maximumPoints))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid maximum points type !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
				}
				if (relationPoints > (float)maximumPoints)
				{
					continue;
				}
			}
			// Reaching here means every configured filter passed for this candidate. With no
			// filters set, the first candidate succeeds at once.
			return QuestExecutionState.Success;
		}
		// Also reached when the game has no minor empires.
		return QuestExecutionState.Running;
	}
}
