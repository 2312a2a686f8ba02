/*
 * Counts the distinct places that hold an empire's traitor populations and succeeds when there are
 * enough of them. A traitor population on a planet counts towards its star system, and one on a
 * mothership counts towards that mothership. Several populations in the same system or on the same
 * mothership count once. Initialize binds the required empire, the optional minimum and the
 * optional count output. Execute can write the distinct count to that output before comparing it
 * with the minimum.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Returns Success if an empire has enough traitor population
/// </summary>    
[Cyrotor.Serialization.SerializationVersion(1)]
public class QuestExecutionTreeCondition_HasTraitors : QuestExecutionTreeCondition
{
    public QuestExecutionTreeCondition_HasTraitors()
    { }

    /// <summary>
    /// The count output is read or written only when the version reports 1 or more, so data
    /// serialized before that version carries no output element.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.MinimumSystemAmount = serializer.SerializeElement<QuestInputArgument>("MinimumSystemAmount", this.MinimumSystemAmount);

        uint version = versionProvider.GetVersionNumber();
        if (version >= 1)
        {
            OutputCount = serializer.SerializeElement<QuestOutputArgument>("OutputCount", OutputCount);
        }
    }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_MinimumSystemAmount"), DefaultValue(null)]
    public QuestInputArgument MinimumSystemAmount { get; set; }

    [XmlElement(typeof(QuestOutputArgument), ElementName = "Output_Count"), DefaultValue(null)]
    public QuestOutputArgument OutputCount { get; set; }

    /// <summary>
    /// The optional minimum and output are bound and checked first, and the required empire last,
    /// so its validity alone decides the result once the optional ones pass.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (MinimumSystemAmount != null)
        {
            MinimumSystemAmount = new QuestInputArgument(MinimumSystemAmount.VarName, context.RetrieveQuestVariableByName(MinimumSystemAmount.VarName));
            if (!MinimumSystemAmount.IsValid)
            {
                return false;
            }
        }
        if (OutputCount != null)
        {
            OutputCount = new QuestOutputArgument(OutputCount.VarName, context.RetrieveQuestVariableByName(OutputCount.VarName));
            if (!OutputCount.IsValid)
            {
                return false;
            }
        }
        Empire = new QuestInputArgument(Empire.VarName, context.RetrieveQuestVariableByName(Empire.VarName));
        return Empire.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        Empire empire = null;
        // A lookup that succeeds but yields a null empire is treated as a failure too, since the
        // empire is dereferenced below.
        if (!Empire.TryGetValue(out empire) || empire == null)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empire !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }

        // Without a configured minimum, a single system or mothership holding traitors is enough
        // for Success.
        int minimumSystemAmount = 1;
        if (MinimumSystemAmount != null && !MinimumSystemAmount.TryGetValue(out minimumSystemAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinimumSystemAmount !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
        }

        DepartmentOfIntelligence departmentOfIntelligence = empire.GetAgency<DepartmentOfIntelligence>();
        if (departmentOfIntelligence == null)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire (no departmentOfIntelligence)!", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }

        // The list holds star systems and motherships as plain objects, and Contains keeps each of
        // them in the list at most once.
        List<object> listOfUniqueOwners = new List<object>();
        for (int i = 0; i < departmentOfIntelligence.TraitorPopulations.Count; i++)
        {
            TraitorPopulation traitorPopulation = departmentOfIntelligence.TraitorPopulations[i];
            // At most one of these casts can succeed. An owner that is a planet with no colonized
            // planet, or with no star system, adds nothing. An owner of any other type also adds
            // nothing.
            PopulationPlanet populationPlanet = traitorPopulation.Owner as PopulationPlanet;
            Mothership populationMothership = traitorPopulation.Owner as Mothership;
            if (populationPlanet != null && populationPlanet.ColonizedPlanet != null)
            {
                ColonizedStarSystem starSystem = populationPlanet.ColonizedPlanet.ColonizedStarSystem;
                if (starSystem != null && !listOfUniqueOwners.Contains(starSystem))
                {
                    // For example, three traitor populations on two planets of the same system,
                    // plus one on a mothership, give a count of 2.
                    listOfUniqueOwners.Add(starSystem);
                }
            }
            else if (populationMothership != null && !listOfUniqueOwners.Contains(populationMothership))
            {
                listOfUniqueOwners.Add(populationMothership);
            }
        }

        if (OutputCount != null && OutputCount.IsValid)
        {
            // The count is written before the minimum test, so the output reflects the result even
            // when the condition fails.
            OutputCount.OutputVariable.Object = listOfUniqueOwners.Count;
        }

        if (listOfUniqueOwners.Count >= minimumSystemAmount)
        {
            return QuestExecutionState.Success;
        }

        return QuestExecutionState.Failure;
    }
}
