/*
 * Quest condition node that checks a resource stock held at a location against optional inclusive
 * bounds. InputLocation must resolve to an ICostResolutionContext. That context supplies both the
 * empire whose treasury is queried and the simulation object that holds the stock. Initialize
 * binds the location and any optional inputs that are present. Execute fills in defaults, asks the
 * treasury for the stock value, and fails when the value cannot be read or falls outside a bound
 * that is set.
 */
using System;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;
using UnityEngine;

public class QuestExecutionTreeCondition_HasResource : QuestExecutionTreeCondition
{
    /// <summary>
    /// Required; must hold an ICostResolutionContext.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Location")]
    public QuestInputArgument InputLocation { get; set; }

    /// <summary>
    /// Optional; when null or unreadable, Execute falls back to the name "Luxury1".
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ResourceName")]
    [DefaultValue((string)null)]
    public QuestInputArgument ResourceName { get; set; }

    /// <summary>
    /// Optional inclusive lower bound; when absent, Execute leaves it at -1, which disables the
    /// check.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Minimum")]
    [DefaultValue((string)null)]
    public QuestInputArgument MinimumAmount { get; set; }

    /// <summary>
    /// Optional inclusive upper bound; when absent, Execute leaves it at -1, which disables the
    /// check.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Maximum")]
    [DefaultValue((string)null)]
    public QuestInputArgument MaximumAmount { get; set; }

    public QuestExecutionTreeCondition_HasResource()
        : base()
    {
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.InputLocation = serializer.SerializeElement<QuestInputArgument>("InputLocation", this.InputLocation);
        this.ResourceName = serializer.SerializeElement<QuestInputArgument>("ResourceName", this.ResourceName);
        this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
        this.MaximumAmount = serializer.SerializeElement<QuestInputArgument>("MaximumAmount", this.MaximumAmount);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        // The location is always bound, but its validity is checked last, after the optional
        // inputs.
        this.InputLocation = new QuestInputArgument(this.InputLocation.VarName, context.RetrieveQuestVariableByName(this.InputLocation.VarName));
        if (this.ResourceName != null)
        {
            this.ResourceName = new QuestInputArgument(this.ResourceName.VarName, context.RetrieveQuestVariableByName(this.ResourceName.VarName));
            if (!this.ResourceName.IsValid)
            {
                return false;
            }
        }

        if (this.MinimumAmount != null)
        {
            this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
            if (!this.MinimumAmount.IsValid)
            {
                return false;
            }
        }

        if (this.MaximumAmount != null)
        {
            this.MaximumAmount = new QuestInputArgument(this.MaximumAmount.VarName, context.RetrieveQuestVariableByName(this.MaximumAmount.VarName));
            if (!this.MaximumAmount.IsValid)
            {
                return false;
            }
        }

        return this.InputLocation.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        string resourceName = "Luxury1";
        // -1 marks a bound as unset, so a configured value of -1 also disables that bound.
        int minimumAmount = -1;
        int maximumAmount = -1;

        ICostResolutionContext cost = null;
        if (!this.InputLocation.TryGetValue(out cost))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid location !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        if (this.ResourceName != null)
        {
            string resourceNameArg;
            // An unreadable name is logged, and the default name is kept.
            if (this.ResourceName.TryGetValue(out resourceNameArg))
            {
                resourceName = resourceNameArg;
            }
            else
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_ResourceName !", context.QuestDefinition.Name, this.GetType().ToString());
            }
        }

        if (this.MinimumAmount != null)
        {
            int minimumAmountArg;
            if (this.MinimumAmount.TryGetValue(out minimumAmountArg))
            {
                minimumAmount = minimumAmountArg;
            }
            else
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinimumAmount !", context.QuestDefinition.Name, this.GetType().ToString());
            }
        }

        if (this.MaximumAmount != null)
        {
            int maximumAmountArg;
            if (this.MaximumAmount.TryGetValue(out maximumAmountArg))
            {
                maximumAmount = maximumAmountArg;
            }
            else
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MaximumAmount !", context.QuestDefinition.Name, this.GetType().ToString());
            }
        }

        // Both the treasury and the stock location come from the same cost context, so they refer
        // to the same empire.
        var departmentOfTheTreasury = cost.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(departmentOfTheTreasury);

        float value = 0f;

        // A stock that cannot be read fails the condition rather than counting as zero.
        if (!departmentOfTheTreasury.TryGetResourceStockValue(cost.StockLocationSimulationObject, resourceName, out value))
        {
            Game.LogError("Could not retrieve stock value of '{0}' in {1}", resourceName, cost.StockLocationSimulationObject);
            return QuestExecutionState.Failure;
        }

        // The float stock is compared with integer bounds. Example: with minimum 5 and maximum 6,
        // a stock of 5.5 passes and 6.2 fails the upper bound.
        if (minimumAmount != -1 && value < minimumAmount)
        {
            return QuestExecutionState.Failure;
        }

        if (maximumAmount != -1 && value > maximumAmount)
        {
            return QuestExecutionState.Failure;
        }

        return QuestExecutionState.Success;
    }
}
