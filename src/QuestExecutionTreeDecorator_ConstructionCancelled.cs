/*
 * Waits for a construction to be cancelled on the owner empire and succeeds on the first
 * cancellation that passes every configured filter. The name, category and sub-category filters
 * test the constructible element; the system filter requires the event context to be a colonized
 * star system on the target node. A string filter that starts with '!' is inverted and rejects
 * elements equal to the rest of the string. Initialize binds each configured argument to the
 * same-named quest variable and fails if any binding is invalid. Execute checks the filters in
 * order and returns Running on the first miss. Unreadable or empty string filters are logged and
 * keep the node Running instead of failing it. No state is kept between events.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Wait until a construction is cancelled (production or purchase) on the owner empire.
/// </summary>
/// <remarks>
/// Error tolerant.
/// </remarks>
public class QuestExecutionTreeDecorator_ConstructionCancelled : QuestExecutionTreeDecorator_EmpireEvent<EventConstructionCancelled>
{
    #region QuestElement Implementation
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ConstructionName")]
    [DefaultValue(null)]
    public QuestInputArgument TargetConstruction { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ConstructionCategory")]
    [DefaultValue(null)]
    public QuestInputArgument TargetConstructionCategory { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ConstructionSubCategory")]
    [DefaultValue(null)]
    public QuestInputArgument TargetConstructionSubCategory { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_System")]
    [DefaultValue(null)]
    public QuestInputArgument TargetSystem { get; set; }

    /// <summary>
    /// Only the four input arguments are stored. There is no version gating and no output argument.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.TargetConstruction = serializer.SerializeElement<QuestInputArgument>("TargetConstruction", this.TargetConstruction);
        this.TargetConstructionCategory = serializer.SerializeElement<QuestInputArgument>("TargetConstructionCategory", this.TargetConstructionCategory);
        this.TargetConstructionSubCategory = serializer.SerializeElement<QuestInputArgument>("TargetConstructionSubCategory", this.TargetConstructionSubCategory);
        this.TargetSystem = serializer.SerializeElement<QuestInputArgument>("TargetSystem", this.TargetSystem);
    }

    /// <inheritdoc/>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context)) //execute QuestExecutionTreeDecorator_EmpireEvent<T>::Initialize
        {
            return false;
        }
        if (this.TargetConstruction != null)
        {
            // Rebinds the argument to the quest variable named by its VarName. An invalid binding
            // stops Initialize with false.
            this.TargetConstruction = new QuestInputArgument(this.TargetConstruction.VarName, context.RetrieveQuestVariableByName(this.TargetConstruction.VarName));
            if (!this.TargetConstruction.IsValid) //checks for an invalid argument
            {
                return false;
            }
        }

        if (this.TargetConstructionCategory != null)
        {
            this.TargetConstructionCategory = new QuestInputArgument(this.TargetConstructionCategory.VarName, context.RetrieveQuestVariableByName(this.TargetConstructionCategory.VarName));
            if (!this.TargetConstructionCategory.IsValid) //checks for an invalid argument
            {
                return false;
            }
        }

        if (this.TargetConstructionSubCategory != null)
        {
            this.TargetConstructionSubCategory = new QuestInputArgument(this.TargetConstructionSubCategory.VarName, context.RetrieveQuestVariableByName(this.TargetConstructionSubCategory.VarName));
            if (!this.TargetConstructionSubCategory.IsValid) //checks for an invalid argument
            {
                return false;
            }
        }

        if (this.TargetSystem != null)
        {
            this.TargetSystem = new QuestInputArgument(this.TargetSystem.VarName, context.RetrieveQuestVariableByName(this.TargetSystem.VarName));
            if (!this.TargetSystem.IsValid)
            {
                return false;
            }
        }

        return true;
    }

    /// <inheritdoc/>
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventConstructionCancelled e)
    {
        // The Construction is only asserted; every filter below reads the constructible element,
        // the event context or the arguments.
        Construction currentConstruction = e.CurrentConstruction;
        Game.AssertNotNull(currentConstruction);

        IConstructible constructionElement = e.ConstructibleElement;
        Game.AssertNotNull(constructionElement);

        if (this.TargetConstruction != null)
        {
            string targetConstructionName = null;
            // Unlike the system check further down, an unreadable name returns Running at once, so
            // this event can never satisfy the node.
            if (!this.TargetConstruction.TryGetValue<string>(out targetConstructionName)) //checks for an invalid argument
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target construction name !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                return QuestExecutionState.Running;
            }

            // Also guards the [0] index below, which would throw on an empty string.
            if (string.IsNullOrEmpty(targetConstructionName)) //checks for an invalid argument
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an empty target construction name !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                return QuestExecutionState.Running;
            }

            // Example: "!Foo" rejects an element named Foo and lets every other name through,
            // while "Foo" lets only Foo through. A value of just "!" compares against the empty
            // string.
            if (targetConstructionName[0] == '!') //if its a negative filter
            {
                if (constructionElement.Name.Equals(targetConstructionName.Substring(1))) //if the constructed element has the same name, we return running
                {
                    return QuestExecutionState.Running;
                }
            }
            else if(!constructionElement.Name.Equals(targetConstructionName))
            {
                return QuestExecutionState.Running;
            }
        }

        if (this.TargetConstructionCategory != null)
        {
            string targetConstructionCategory = null;
            // Same handling as the name: an unreadable or empty category logs an error and keeps
            // the node Running.
            if (!this.TargetConstructionCategory.TryGetValue<string>(out targetConstructionCategory)) //checks for an invalid argument
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target construction category !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                return QuestExecutionState.Running;
            }

            if (string.IsNullOrEmpty(targetConstructionCategory)) //checks for an invalid argument
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an empty target construction category !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                return QuestExecutionState.Running;
            }

            // Example: "!X" rejects category X, while "X" accepts only X.
            if (targetConstructionCategory[0] == '!') //if its a negative filter
            {
                if (constructionElement.Category == targetConstructionCategory.Substring(1)) //if the constructed element has the same category, we return running
                {
                    return QuestExecutionState.Running;
                }
            }
            else if (constructionElement.Category != targetConstructionCategory)
            {
                return QuestExecutionState.Running;
            }
        }

        if (this.TargetConstructionSubCategory != null)
        {
            string targetConstructionSubCategory = null;
            // Same handling as the name and category filters.
            if (!this.TargetConstructionSubCategory.TryGetValue<string>(out targetConstructionSubCategory)) //checks for an invalid argument
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target construction sub category !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                return QuestExecutionState.Running;
            }

            if (string.IsNullOrEmpty(targetConstructionSubCategory)) //checks for an invalid argument
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an empty target construction subcategory !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                return QuestExecutionState.Running;
            }

            // The same leading '!' inversion applies to the sub-category.
            if (targetConstructionSubCategory[0] == '!') //if its a negative filter
            {
                if (constructionElement.SubCategory == targetConstructionSubCategory.Substring(1)) //if the constructed element has the same sub category, we return running
                {
                    return QuestExecutionState.Running;
                }
            }
            else if(constructionElement.SubCategory != targetConstructionSubCategory)
            {
                return QuestExecutionState.Running;
            }
        }

        if (this.TargetSystem != null)
        {
            StarSystemNode targetSystem = null;
            // Here a failed read is only logged, and the node comparison still runs with the value
            // that came out.
            if (!this.TargetSystem.TryGetValue<StarSystemNode>(out targetSystem)) //checks for an invalid argument
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target system !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
            }
            // A context that is not a ColonizedStarSystem gives null, so with TargetSystem set,
            // cancellations outside a colonized system never match.
            ColonizedStarSystem colonizedStarSystem = e.Context as ColonizedStarSystem;
            if (colonizedStarSystem == null || colonizedStarSystem.Node != targetSystem) //checks for the system, continue waiting if the event is not the good one
            {
                return QuestExecutionState.Running;
            }
        }
        // Every configured filter has passed. With no filters configured, the first cancellation
        // succeeds.
        return QuestExecutionState.Success;
    }
    #endregion;
}
