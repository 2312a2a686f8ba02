/*
 * Abstract base for fleet actions that adds fleet-specific initiator checks and optional extra
 * resource costs read from XML. CheckInitiator rejects missing, destroyed or (unless a subclass
 * allows it) automated fleets. It then runs the entity-level checks, requires each configured
 * extra cost to be affordable, and finally rejects locked fleets. TryPayExtraCost and
 * CanFleetAffordExtraCost both go through PayOrCheckExtraCost, so paying and checking pick ships
 * by the same rules and differ only in whether resources actually move.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public abstract class FleetActionDefinition : EntityActionDefinition
{
    protected FleetActionDefinition()
    { }

    /// <summary>
    /// Null when the XML has no ExtraCost elements, which CheckInitiator treats as having no extra
    /// costs.
    /// </summary>
    [XmlElement("ExtraCost")]
    public FleetActionExtraCost[] ExtraCosts
    {
        get;
        private set;
    }

    /// <summary>
    /// Subclasses return true to let automated fleets start the action.
    /// </summary>
    protected virtual bool AllowAutomatedFleets { get { return false; } }

    public bool TryPayExtraCost(Fleet fleet, IActionExtraCost cost, List<FailureInfo> failureInfos = null)
    {
        return this.PayOrCheckExtraCost(fleet, cost, failureInfos, true);
    }

    public bool CanFleetAffordExtraCost(Fleet fleet, IActionExtraCost cost, List<FailureInfo> failureInfos = null, List<CheckedCost> checkedCosts = null)
    {
        return this.PayOrCheckExtraCost(fleet, cost, failureInfos, false, checkedCosts);
    }

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        Fleet fleet = initiator as Fleet;
        if (fleet == null || fleet.IsDestroyed)
            return false;

        if (fleet.IsAutomated && !this.AllowAutomatedFleets)
        {
            // Automated fleets are flagged for discard rather than given a user-facing reason.
            FailureInfo.Add((StaticString)"Discard", failureInfos);
            return false;
        }

        if (!base.CheckInitiator(initiator, failureInfos, flag))
            return false;

        if (this.ExtraCosts != null)
        {
            for (int i = 0; i < this.ExtraCosts.Length; i++)
            {
                // Each cost is checked on its own with a null checkedCosts list, and the first
                // unaffordable one stops the check.
                if (!CanFleetAffordExtraCost(fleet, this.ExtraCosts[i], failureInfos, null))
                    return false;
            }
        }

        if (fleet.IsLocked)
        {
            FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
            return false;
        }

        return true;
    }

    /// <summary>
    /// AllShips needs every ship to pay, and the first ship that cannot ends the call; when paying,
    /// ships handled before it have already been charged. OneShip succeeds on the first ship able
    /// to pay. Mothership charges only the fleet's mothership, and a fleet without one returns
    /// false with no failure entry. Any failure uses the cost's own Flags when set, or a
    /// location-specific default flag.
    /// </summary>
    private bool PayOrCheckExtraCost(Fleet fleet, IActionExtraCost cost, List<FailureInfo> failureInfos, bool doPay, List<CheckedCost> checkedCosts = null)
    {
        Game.AssertNotNull(fleet.Empire);
        DepartmentOfTheTreasury agency = fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(agency);

        switch (cost.Location)
        {
            case ExtraCostLocation.AllShips:
                {
                    foreach (Ship ship in fleet.ShipsIncludingHero)
                    {
                        if (!PayOrCheckCost(agency, ship.SimulationObject, cost.ResourceName, cost.Value, doPay, checkedCosts))
                        {
                            if (cost.Flags == null)
                            {
                                FailureInfo.Add(FailureFlags.CannotAffordExtraCostsOnAllShips, cost, ship, failureInfos);
                            }
                            else
                            { 
                                FailureInfo.AddFlags(cost.Flags, failureInfos, cost.Value);
                            }
                            return false;
                        }
                    }

                    return true;
                }
            case ExtraCostLocation.OneShip:
                {
                    foreach (Ship ship in fleet.ShipsIncludingHero)
                    {
                        if (PayOrCheckCost(agency, ship.SimulationObject, cost.ResourceName, cost.Value, doPay, checkedCosts))
                            return true;
                    }

                    if (cost.Flags == null)
                    {
                        FailureInfo.Add(FailureFlags.CannotAffordExtraCostsOnOneShip, cost, fleet, failureInfos);
                    }
                    else
                    {
                        FailureInfo.AddFlags(cost.Flags, failureInfos, cost.Value);
                    }
                    return false;
                }
            case ExtraCostLocation.Mothership:
                {
                    Mothership mothership = Mothership.GetMothershipInFleet(fleet);
                    if (mothership == null)
                        return false;

                    if (PayOrCheckCost(agency, mothership.SimulationObject, cost.ResourceName, cost.Value, doPay, checkedCosts))
                        return true;

                    if (cost.Flags == null)
                    {
                        FailureInfo.Add(FailureFlags.CannotAffordExtraCostsOnMothership, cost, fleet, failureInfos);
                    }
                    else
                    {
                        FailureInfo.AddFlags(cost.Flags, failureInfos, cost.Value);
                    }
                    return false;
                }
        }

        // A location not handled above counts as unaffordable.
        return false;
    }

    /// <summary>
    /// A cost of 10 becomes a transfer of -10 from the ship's simulation object.
    /// </summary>
    private bool PayOrCheckCost(DepartmentOfTheTreasury departmentOfTheTreasury, SimulationObject referenceLocation, StaticString resourceName, float value, bool doPay, List<CheckedCost> checkedCosts)
    {
        bool success;
        float cost = value;

        // When checking succeeds, the original value is recorded with CheckedCost.Add, not the
        // amount returned by Combine.
        cost = CheckedCost.Combine(referenceLocation, resourceName, cost, checkedCosts);

        float diffValue = -cost;

        if (doPay)
            success = departmentOfTheTreasury.TryTransferResources(referenceLocation, resourceName, diffValue);
        else
            success = departmentOfTheTreasury.IsTransferOfResourcePossible(referenceLocation, resourceName, ref diffValue);

        if (success)
            CheckedCost.Add(referenceLocation, resourceName, value, checkedCosts);

        return success;
    }
}
