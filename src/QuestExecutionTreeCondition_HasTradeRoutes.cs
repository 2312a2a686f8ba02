/*
 * Tests an empire's trade network against two minimums: the total trade routes across all its
 * trading companies, and the number of external subsidiaries still available. Initialize binds the
 * required empire and the two optional amounts, and Execute compares the live counts with them.
 * Both minimums have to be met for Success.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using System.ComponentModel;
using System.Xml.Serialization;

/// <summary>
/// Returns Success if the empire total trade route and available external subsidaries amount are greater than the specified amounts
/// </summary>    
public class QuestExecutionTreeCondition_HasTradeRoutes : QuestExecutionTreeCondition
{
    public QuestExecutionTreeCondition_HasTradeRoutes()
    { }

    /// <summary>
    /// Only elements are serialized, since this node has no attributes of its own. Each key is the
    /// bare name, without the "Input_" prefix used by the XmlElement names.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.TradeRouteAmount = serializer.SerializeElement<QuestInputArgument>("TradeRouteAmount", this.TradeRouteAmount);
        this.ExternalSubsidiariesAmount = serializer.SerializeElement<QuestInputArgument>("ExternalSubsidiariesAmount", this.ExternalSubsidiariesAmount);
    }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_TradeRouteAmount"), DefaultValue(null)]
    public QuestInputArgument TradeRouteAmount { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_ExternalSubsidiariesAmount"), DefaultValue(null)]
    public QuestInputArgument ExternalSubsidiariesAmount { get; set; }

    /// <summary>
    /// Empire is bound first but its validity is checked only at the end, after the optional
    /// amounts have been bound and checked. An invalid optional amount therefore fails
    /// initialization whether or not the empire is valid.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        Empire = new QuestInputArgument(Empire.VarName, context.RetrieveQuestVariableByName(Empire.VarName));
        if (TradeRouteAmount != null)
        {
            TradeRouteAmount = new QuestInputArgument(TradeRouteAmount.VarName, context.RetrieveQuestVariableByName(TradeRouteAmount.VarName));
            if (!TradeRouteAmount.IsValid)
            {
                return false;
            }
        }
        if (ExternalSubsidiariesAmount != null)
        {
            ExternalSubsidiariesAmount = new QuestInputArgument(ExternalSubsidiariesAmount.VarName, context.RetrieveQuestVariableByName(ExternalSubsidiariesAmount.VarName));
            if (!ExternalSubsidiariesAmount.IsValid)
            {
                return false;
            }
        }
        return Empire.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        Empire empire = null;
        // A threshold left out of the definition stays at 0, which any count of zero or more
        // meets, so omitting an amount effectively skips that check.
        int minTradeRouteAmount = 0;
        int minExternalSubsidiaryAmount = 0;

        if (!Empire.TryGetValue(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empire !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }
        if (TradeRouteAmount != null && !TradeRouteAmount.TryGetValue(out minTradeRouteAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_TradeRouteAmount !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }
        if (ExternalSubsidiariesAmount != null && !ExternalSubsidiariesAmount.TryGetValue(out minExternalSubsidiaryAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_ExternalSubsidiariesAmount !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }

        DepartmentOfCommerce departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
        Game.AssertNotNull(departmentOfCommerce);

        // Route counts from all trading companies are added into one total. For example, companies
        // holding 2 and 3 routes give 5.
        int tradeRoutesCount = 0;
        for(int i=0; i<departmentOfCommerce.TradingCompanies.Count; i++)
        {
            TradingCompany tradingCompany = departmentOfCommerce.TradingCompanies[i];
            tradeRoutesCount += tradingCompany.TradingRoutesCount;
        }
        int availableExternalSubsidariesCount = departmentOfCommerce.GetAvailableExternalSubsidiariesCount();

        // Both conditions must hold. For example, with minimums of 4 routes and 1 subsidiary, 5
        // routes and 0 available subsidiaries fail, while 5 and 1 succeed.
        if (tradeRoutesCount >= minTradeRouteAmount && availableExternalSubsidariesCount >= minExternalSubsidiaryAmount)
        {
            return QuestExecutionState.Success;
        }
        return QuestExecutionState.Failure;
    }


}
