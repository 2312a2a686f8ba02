/// <summary>
/// Outpost action whose growth bonus scales with the number of trade routes crossing its star
/// system. Load gets the initiating empire's commerce department, fails if there is none, and
/// subscribes to its trading company and company structure changes; Release unsubscribes from both.
/// ClientInitialize and both events recount the routes that pass through the system's node, write
/// the count times GrowthMultiplier into the system's crossing-bonus property and refresh the
/// system.
/// </summary>
public class OutpostActionBoostGrowthWithTradeRoutes : OutpostAction {
    public OutpostActionBoostGrowthWithTradeRoutes(ulong entityActionID, OutpostActionBoostGrowthWithTradeRoutesDefinition definition, ColonizedStarSystem initiator, EntityActionContext context)
            : base(entityActionID, (OutpostActionDefinition)definition, initiator, context) {
    }

    protected OutpostActionBoostGrowthWithTradeRoutes() {
    }

    public OutpostActionBoostGrowthWithTradeRoutesDefinition OutpostActionBoostGrowthWithTradeRoutesDefinition { get { return this.Definition as OutpostActionBoostGrowthWithTradeRoutesDefinition; } }

    DepartmentOfCommerce departmentOfCommerce;

    public override bool Load() {
        if (!base.Load()) {
            return false;
        }

        Empire empire = this.Initiator.GetEmpire();
        this.departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
        if (this.departmentOfCommerce == null) {
            // When the department is missing, the load reports failure and the subscriptions below
            // are skipped.
            return false;
        }
        this.departmentOfCommerce.TradingCompanyCollectionChange += this.DepartmentOfCommerce_TradingCompanyCollectionChange;
        this.departmentOfCommerce.TradingCompanyStructureCollectionChanged += this.DepartmentOfCommerce_TradingCompanyStructureCreated;

        return true;
    }

    public override void Release() {
        if (this.departmentOfCommerce != null) {
            this.departmentOfCommerce.TradingCompanyCollectionChange -= this.DepartmentOfCommerce_TradingCompanyCollectionChange;
            this.departmentOfCommerce.TradingCompanyStructureCollectionChanged -= this.DepartmentOfCommerce_TradingCompanyStructureCreated;
            this.departmentOfCommerce = null;
        }

        base.Release();
    }

    protected override void ClientInitialize() {
        base.ClientInitialize();
        this.RefreshNumberOfCrossingTradeRoutes();
    }

    void DepartmentOfCommerce_TradingCompanyStructureCreated(object sender, TradingCompanyStructureCollectionChangedEventArgs e) {
        this.RefreshNumberOfCrossingTradeRoutes();
    }

    void DepartmentOfCommerce_TradingCompanyCollectionChange(object sender, TradingCompanyCollectionChangeEventArgs e) {
        this.RefreshNumberOfCrossingTradeRoutes();
    }

    void RefreshNumberOfCrossingTradeRoutes() {
        if (this.departmentOfCommerce != null) {
            System.Collections.Generic.IEnumerable<TradingRoute> tradingRoutesPassingThroughNode = this.departmentOfCommerce.GetTradingRoutesPassingThroughNode(this.ColonizedStarSystem.Node.NodePosition, true);
            // Enumerable.Count walks the whole sequence to count it.
            int count = System.Linq.Enumerable.Count(tradingRoutesPassingThroughNode);

            // With 3 crossing routes and a multiplier of 2 the bonus is 6; with no routes it is
            // set back to 0.
            this.ColonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.OutpostActionTradeRoutesCrossingBonus, (float)(count * this.OutpostActionBoostGrowthWithTradeRoutesDefinition.GrowthMultiplier));
            this.ColonizedStarSystem.Refresh(silent: false);
        }
    }
}
