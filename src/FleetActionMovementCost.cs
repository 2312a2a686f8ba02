/*
 * Describes the movement-point cost of a fleet action as an XML formula, tokenized to reverse
 * Polish notation when set, plus optional resource costs charged to the ship that bears the
 * movement. GetMovementCostForShip evaluates the formula for one ship through a shared interpreter
 * context under a lock. The other methods walk the fleet's ships and skip any ship whose formula
 * gives 0 or that cannot afford every resource cost. GetMovementCost returns the first qualifying
 * ship's cost, capped by its movement. ComputeShipCost picks the qualifying ship left with the
 * most movement, and CheckInitiator succeeds once any ship qualifies.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

public class FleetActionMovementCost
{
    private string privateSpentMovementPointsFormula;
    /// <summary>
    /// One context is shared by every call on this instance, so registering the ship and running
    /// the formula must happen under the same lock, or a concurrent call could swap the ship in
    /// between.
    /// </summary>
    private InterpreterContext context = new InterpreterContext();

    public FleetActionMovementCost()
    {
    }

    [XmlIgnore]
    public object[] MovementPointsCostFormulaTokens { get; private set; }

    [XmlElement("Formula")]
    public string SpentMovementPointsFormula
    {
        get
        {
            return this.privateSpentMovementPointsFormula;
        }

        // Setting the formula re-tokenizes it, which keeps the tokens in step with the text.
        protected set
        {
            this.privateSpentMovementPointsFormula = value;
            this.MovementPointsCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
        }
    }

    /// <summary>
    /// Failure flag that CheckInitiator reports for a ship whose formula gives 0.
    /// </summary>
    [XmlAttribute("Flags")]
    public string MovementPointsCostFailureFlag { get; private set; }

    [XmlIgnore]
    public virtual ICost[] CostsOnShipWithLowestMovementImpact
    {
        get
        {
            return this.XmlSerializableCostsOnShipWithLowestMovementImpact;
        }
    }

    [XmlElement(Type = typeof(ConstructionCost), ElementName = "CostOnShipWithLowestMovementImpact")]
    [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCostOnShipWithLowestMovementImpact")]
    public ICost[] XmlSerializableCostsOnShipWithLowestMovementImpact { get; protected set; }

    public float GetMovementCostForShip(Ship ship)
    {
        lock (this.context)
        {
            this.context.Register(InterpreterContext.ContextName, ship.SimulationObject);

            try
            {
                // An exception is logged and the method falls through to 0, which callers treat
                // the same as a ship with no cost and skip.
                return (float)Cyrotor.Unity.Framework.Interpreter.Execute(this.MovementPointsCostFormulaTokens, context);
            }
            catch (System.Exception exception)
            {
                Game.LogException(exception);
            }
        }

        return 0f;
    }

    public float GetMovementCost(Fleet fleet, ICostProvider costProvider)
    {
        DepartmentOfTheTreasury agency = fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(agency);

        foreach (Ship ship in fleet.ShipsIncludingHero)
        {
            float movementCostForShip = this.GetMovementCostForShip(ship);
            // A cost of 0 marks the ship as unable to take the action, so it is skipped rather
            // than chosen for free.
            if (movementCostForShip == 0f)
                continue;

            if (this.CostsOnShipWithLowestMovementImpact != null)
            {
                bool canAfford = true;
                ICostResolutionContext costContext = ship;
                // Every listed cost must be possible for this ship, and the first one that is not
                // makes the whole ship ineligible.
                for (int i = 0; i < this.CostsOnShipWithLowestMovementImpact.Length; i++)
                {
                    ICost cost = this.CostsOnShipWithLowestMovementImpact[i];
                    float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(costContext, costProvider, cost);
                    float transferred = -productionCost;
                    if (!agency.IsTransferOfResourcePossible(costContext.StockLocationSimulationObject, cost.ResourceName, ref transferred))
                    {
                        canAfford = false;
                        break;
                    }
                }

                if (!canAfford)
                    continue;
            }

            // The charge never exceeds what the ship has: with 3 movement and a formula result of
            // 5, it returns 3.
            return Math.Min(ship.Movement, movementCostForShip);
        }

        return 0f;
    }

    public bool ComputeShipCost(Fleet fleet, ICostProvider costProvider, out FleetActionShipComputedCosts computedCost)
    {
        computedCost = null;

        DepartmentOfTheTreasury agency = fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(agency);

        GameEntityGUID shipGUID = GameEntityGUID.Zero;
        // Starting at float.MinValue lets the first qualifying ship always win. The strict
        // comparison below keeps the earlier ship on ties.
        float maxMovement = float.MinValue;
        float movementCost = 0f;
        EntityActionComputedCost[] lowestComputedCost = null;

        List<EntityActionComputedCost> buffer = new List<EntityActionComputedCost>();

        foreach (Ship ship in fleet.ShipsIncludingHero)
        {
            float movementCostForShip = this.GetMovementCostForShip(ship);
            if (movementCostForShip == 0f)
                continue;

            if (this.CostsOnShipWithLowestMovementImpact != null)
            {
                bool canAfford = true;
                buffer.Clear();
                ICostResolutionContext costContext = ship;

                for (int i = 0; i < this.CostsOnShipWithLowestMovementImpact.Length; i++)
                {
                    ICost cost = this.CostsOnShipWithLowestMovementImpact[i];
                    float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(costContext, costProvider, cost);
                    float transferred = -productionCost;
                    if (!agency.IsTransferOfResourcePossible(costContext.StockLocationSimulationObject, cost.ResourceName, ref transferred))
                    {
                        canAfford = false;
                        break;
                    }

                    buffer.Add(new EntityActionComputedCost(cost.ResourceName, productionCost));
                }

                if (!canAfford)
                    continue;
            }

            float remainingMovement = ship.Movement - movementCostForShip;

            // We avoid direct calculations when keeping the ship with the highest movement points remaining. This is necessary to avoid cross platform discrepencies.
            if (remainingMovement > maxMovement)
            {
                movementCost = movementCostForShip;
                maxMovement = remainingMovement;
                shipGUID = ship.GUID;
                // The buffer is reused for every ship, so ToArray takes a copy before the next
                // Clear. When there are no resource costs, the copy is empty.
                lowestComputedCost = buffer.ToArray();
            }
        }

        // If no ship qualified, shipGUID keeps its initial Zero value, and the method returns
        // false with computedCost left null.
        if (!shipGUID.IsValid)
            return false;

        computedCost = new FleetActionShipComputedCosts(shipGUID, lowestComputedCost, movementCost);
        return true;
    }

    /// <summary>
    /// Each failing ship adds a failure entry. The first ship that qualifies clears all entries and
    /// returns true. If none qualifies, the entries are sorted in descending order before false is
    /// returned.
    /// </summary>
    public bool CheckInitiator(Fleet fleet, ICostProvider costProvider, List<FailureInfo> failureInfos = null)
    {
        DepartmentOfTheTreasury agency = fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(agency);

        foreach (Ship ship in fleet.ShipsIncludingHero)
        {
            float movementCostForShip = this.GetMovementCostForShip(ship);
            if (movementCostForShip == 0f)
            {
                FailureInfo.Add(1, (StaticString)MovementPointsCostFailureFlag, failureInfos);
                continue;
            }

            if (this.CostsOnShipWithLowestMovementImpact != null)
            {
                bool canAfford = true;
                ICostResolutionContext costContext = ship;

                for (int i = 0; i < this.CostsOnShipWithLowestMovementImpact.Length; i++)
                {

                    ICost cost = this.CostsOnShipWithLowestMovementImpact[i];
                    float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(costContext, costProvider, cost);
                    float transferred = -productionCost;
                    if (!agency.IsTransferOfResourcePossible(costContext.StockLocationSimulationObject, cost.ResourceName, ref transferred))
                    {
                        canAfford = false;
                        break;
                    }
                }

                if (!canAfford)
                {
                    FailureInfo.Add(2, FailureFlags.CannotAfford, CostsOnShipWithLowestMovementImpact, costContext, failureInfos);
                    continue;
                }
            }

            FailureInfo.Clear(failureInfos);
            return true;
        }

        FailureInfo.SortDescending(failureInfos);
        return false;
    }
}
