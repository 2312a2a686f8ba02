/*
 * Checks an empire's trade income for one named resource across its trading companies. The check
 * passes when any single company meets the minimum, or, in summed mode, when the total across all
 * companies does. Initialize must bind the three required arguments before Execute reads them.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using System.Xml.Serialization;

/// <summary>
/// Returns Success if the empire has a total trade income greater than the specified amount
/// </summary>
public class QuestExecutionTreeCondition_HasTradeIncome : QuestExecutionTreeCondition
{
    /// <summary>
    /// Starting with SummedAmount off means the default check looks for any single company reaching
    /// the minimum, not a combined total.
    /// </summary>
    public QuestExecutionTreeCondition_HasTradeIncome()
    {
        this.SummedAmount = false;
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.SummedAmount = serializer.SerializeAttribute("SummedAmount", SummedAmount);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.ResourceName = serializer.SerializeElement<QuestInputArgument>("ResourceName", this.ResourceName);
        this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
    }

    [XmlAttribute(typeof(bool), AttributeName = "SummedAmount")]
    public bool SummedAmount{ get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_ResourceName")]
    public QuestInputArgument ResourceName { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
    public QuestInputArgument MinimumAmount { get; set; }

    /// <summary>
    /// All three arguments are required. Each is rebound to its quest variable before any validity
    /// is checked, and one invalid argument is enough to make initialization return false.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        this.ResourceName = new QuestInputArgument(this.ResourceName.VarName, context.RetrieveQuestVariableByName(this.ResourceName.VarName));
        this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
        return this.Empire.IsValid && this.ResourceName.IsValid && this.MinimumAmount.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        Empire empire = null;
        string resourceName = null;
        int minAmount = 0;

        if (!this.Empire.TryGetValue(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empire !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }
        if (!this.ResourceName.TryGetValue(out resourceName))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_ResourceName !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }
        if (!this.MinimumAmount.TryGetValue(out minAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinimumAmount !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }

        DepartmentOfCommerce departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
        Game.AssertNotNull(departmentOfCommerce);
        // The loop serves both modes. In per-company mode it can return on the first qualifying
        // company, and in summed mode it accumulates every company's income for the check after
        // the loop.
        float summedAmount = 0;
        for (int i = 0; i < departmentOfCommerce.TradingCompanies.Count; i++)
        {
            TradingCompany tradingCompany = departmentOfCommerce.TradingCompanies[i];
            // The income is read as the company's property named by the resource input, so the
            // resource name has to match a property name of TradingCompany.
            float income = tradingCompany.GetPropertyValue(resourceName);
            // For example, with incomes of 30 and 50 and a minimum of 60, per-company mode fails
            // because no single company reaches 60, while summed mode succeeds with a total of 80.
            if (!SummedAmount && income >= minAmount)
            {
                return QuestExecutionState.Success;
            }
            summedAmount += income;
        }

        // If the empire has no trading companies, the sum stays 0. Summed mode then succeeds only
        // when the minimum is 0 or less, and per-company mode always fails.
        if (SummedAmount && summedAmount >= minAmount)
        {
            return QuestExecutionState.Success;
        }

        return QuestExecutionState.Failure;
    }
}
