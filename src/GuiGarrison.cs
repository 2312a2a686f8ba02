/*
 * Wraps a garrison for the GUI and exposes the figures its panels show: health, manpower, military
 * power, damage per weapon type, absorption, cargo, destination and range efficiencies. Most
 * figures are recomputed on every read by summing a property over the ships, hero included.
 * Fighter and bomber counts are computed once and cached. When the garrison is a Fleet, fleet-only
 * values come from it; otherwise they fall back to zero, infinity or false. Health and military
 * power of fleets that are neither the player's nor allied are scaled by multipliers the fleet
 * supplies. The fake-power, fake-health, kamikaze and honor flags are shown only to the owner.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiGarrison : GuiWrapper, IGarrisonInfoProvider, IMilitaryPowerBalanceProvider, IRangeEfficiencyProvider
{
    /// <summary>
    /// Scratch buffers for GetRangeEfficiencies, shared by every instance and cleared at the start
    /// of each call.
    /// </summary>
    private static List<StaticString> rangeNames = new List<StaticString>();
    private static Dictionary<StaticString, float> rangeEfficienciesMaxima = new Dictionary<StaticString, float>();
    /// <summary>
    /// Looked up on the first IsPlayerOwner read and kept afterward.
    /// </summary>
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    /// <summary>
    /// -1 means not yet computed; the first read fills the value, and later reads return it even if
    /// the ships change.
    /// </summary>
    private float fighterCount = -1;
    private float bomberCount = -1;

    public GuiGarrison(Garrison garrison)
        : base(garrison.Name)
    {
        this.Garrison = garrison;
        // Null when the garrison is not a Fleet; IsFleet and the fleet-only members test this.
        this.Fleet = this.Garrison as Fleet;
    }

    public Garrison Garrison { get; private set; }
    public Fleet Fleet { get; private set; }
    /// <summary>
    /// GameEntityGUID.Zero when there is no garrison.
    /// </summary>
    public virtual GameEntityGUID GUID { get { return this.Garrison != null ? this.Garrison.GUID : GameEntityGUID.Zero; } }
    /// <summary>
    /// The player's own garrisons show their real empire; others show their displayed empire.
    /// </summary>
    public virtual Empire DisplayedEmpire { get { return this.Garrison != null ? (this.Garrison.Empire == Gui.PlayerEmpire ? Gui.PlayerEmpire : this.Garrison.DisplayedEmpire) : null; } }
    public virtual Empire Empire { get { return this.Garrison != null ? this.Garrison.Empire : null; } }
    /// <summary>
    /// White when no empire is displayed.
    /// </summary>
    public override Color Color { get { return (this.DisplayedEmpire != null ? this.DisplayedEmpire.Color : Color.white); } }
    public override string TooltipClass { get { return "Garrison"; } }
    public virtual Hero AssignedHero { get { return (this.Fleet != null) ? this.Fleet.AssignedHero : null; } }
    public virtual float ExpeditionPower { get { return IsFleet ? this.Fleet.ExpeditionPower : 0f; } }
    public virtual float CommandPoints { get { return this.Garrison.CommandPoints; } }

    public float Upkeep { get { return IsFleet ? this.Fleet.GetPropertyValue(SimulationProperties.Garrison.GarrisonMoneyUpkeep) : 0.0f; } }
    public bool IsPlayerOwner
    {
        get
        {
            if (playerControllerRepositoryService == null)
            {
                playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
                Gui.AssertNotNull(playerControllerRepositoryService);
            }
            // Compares the active player's empire with the garrison's real empire, not its
            // displayed one.
            return playerControllerRepositoryService.ActivePlayerController.Empire == this.Empire;
        }
    }

    public string LocalizedName { get { return this.Garrison.LocalizedName; } }

    /// <summary>
    /// Non-fleet garrisons report unlimited command capacity.
    /// </summary>
    public float MaximumCommandPoints { get { return IsFleet ? this.Garrison.MaximumCommandPoints : float.PositiveInfinity; } }
    public float MovementPoints { get { return IsFleet ? this.Fleet.CurrentMovementPoints : 0.0f; } }
    public float MaximumMovementPoints { get { return IsFleet ? this.Garrison.GetPropertyValue(SimulationProperties.Fleet.MaximumMovement) : 0.0f; } }
    public float Health
    {
        get
        {
            float health = 0f;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                health += item.GetPropertyValue(SimulationProperties.Ship.Health);
            }
            // Scaled by ShownHealthMultiplier, which is 1 unless the fleet belongs to an empire
            // that is neither the player's nor allied.
            return health * ShownHealthMultiplier;
        }
    }
    public float MaximumHealth
    {
        get
        {
            float maximumHealth = 0f;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                maximumHealth += item.GetPropertyValue(SimulationProperties.Ship.MaximumHealth);
            }
            return maximumHealth * ShownHealthMultiplier;
        }
    }
    public float HealthRegenPercentage
    {
        get
        {
            float percentage = 0f;
            float maxHealth = 0f;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                // Each ship adds its ratio times its maximum health plus its flat regeneration;
                // e.g. ships of max 100 and 300 with ratios 0.1 and 0.05 and flat 0 and 5 give
                // (10+15+5)/400 = 0.075.
                percentage += item.HealthRegenerationRatio*item.GetPropertyValue(SimulationProperties.Ship.MaximumHealth) + item.FlatHealthRegeneration;
                maxHealth += item.GetPropertyValue(SimulationProperties.Ship.MaximumHealth);
            }
            // Zero when the ships have no maximum health, which avoids dividing by zero.
            return maxHealth > 0 ? percentage / maxHealth : 0;
        }
    }
    public float Manpower
    {
        get
        {
            float manpower = 0f;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                // Manpower values are plain sums with no shown multiplier, unlike health and
                // military power.
                manpower += item.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
            }
            return manpower;
        }
    }
    public float MaximumManpower
    {
        get
        {
            float maximumManpower = 0f;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                maximumManpower += item.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
            }
            return maximumManpower;
        }
    }
    public float ManpowerRegen
    {
        get
        {
            float manpowerRegen = 0f;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                manpowerRegen += item.GetPropertyValue(SimulationProperties.Ship.NetShipManpower);
            }
            return manpowerRegen;
        }
    }
    public float OffensiveMilitaryPower
    {
        get
        {
            float offensiveMilitaryPower = 0f;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                offensiveMilitaryPower += item.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower);
            }
            // Scaled the same way as health, but with the military power multiplier.
            return offensiveMilitaryPower * ShownMilitaryPowerMultiplier;
        }
    }
    public float DefensiveMilitaryPower
    {
        get
        {
            float defensiveMilitaryPower = 0f;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                defensiveMilitaryPower += item.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower);
            }
            return defensiveMilitaryPower * ShownMilitaryPowerMultiplier;
        }
    }
    public float KineticPower
    {
        get
        {
            float kineticPower = 0;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                // The damage figures read the ship design's ship, so they reflect the design
                // rather than this ship's current state.
                kineticPower += item.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondKinetic);
            }
            return kineticPower;
        }
    }
    public float MissilePower
    {
        get
        {
            float missilesPower = 0;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                missilesPower += item.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondMissile);
            }
            return missilesPower;
        }
    }
    public float LaserPower
    {
        get
        {
            float laserPower = 0;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                laserPower += item.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondLaser);
            }
            return laserPower;
        }
    }
    public float BeamPower
    {
        get
        {
            float beamPower = 0;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                beamPower += item.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondBeam);
            }
            return beamPower;
        }
    }
    public float PlatingAbsorption
    {
        get
        {
            float platingAbsorption = 0;
            int shipsCount = 0;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                float hullAbsorption = item.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullPlatingAbsorption);
                float hullWeakness = item.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);
                // Ships whose absorption and weakness are both zero add nothing but still count in
                // the average.
                if (hullAbsorption + hullWeakness > 0)
                {
                    // Each ship adds absorption / (absorption + weakness); e.g. 30 and 10 give
                    // 0.75, and averaging with a ship at 0 and 0 gives 0.375.
                    platingAbsorption += hullAbsorption / (hullAbsorption + hullWeakness);
                }
                shipsCount++;
            }
            return shipsCount > 0 ? platingAbsorption / shipsCount : 0;
        }
    }
    public float ShieldAbsorption
    {
        get
        {
            float shieldAbsorption = 0;
            int shipsCount = 0;
            foreach (Ship item in Garrison.ShipsIncludingHero)
            {
                float shieldAbsorptionValue = item.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.ShieldAbsorption);
                float hullWeakness = item.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);
                if (shieldAbsorptionValue + hullWeakness > 0)
                {
                    // The same ratio as plating, with the shield value set against hull weakness.
                    shieldAbsorption += shieldAbsorptionValue / (shieldAbsorptionValue + hullWeakness);
                }
                shipsCount++;
            }
            return shipsCount > 0 ? shieldAbsorption / shipsCount : 0;
        }
    }
    public float ActionPoints { get { return this.Garrison.GetPropertyValue(SimulationProperties.Garrison.ActionPointStock); } }
    public float FighterUnitsCount
    {
        get
        {
            // Computed on first use over GetGuiShips(true), so the hero ship is counted.
            if (this.fighterCount < 0f)
            {
                this.fighterCount = 0f;
                foreach (GuiShip guiShip in this.GetGuiShips(true))
                {
                    this.fighterCount += guiShip.FighterUnitsCount;
                }
            }
            return this.fighterCount;
        }
    }
    public float BomberUnitsCount
    {
        get
        {
            // Cached in the same way as the fighter count.
            if (this.bomberCount < 0f)
            {
                this.bomberCount = 0f;
                foreach (GuiShip guiShip in this.GetGuiShips(true))
                {
                    this.bomberCount += guiShip.BomberUnitsCount;
                }
            }
            return this.bomberCount;
        }
    }
    public string AutomatedFleetCargo
    {
        get
        {
            // Reads Fleet directly, so this needs a fleet; a non-automated fleet gives an empty
            // string.
            if (this.Fleet.IsAutomated)
            {
                string cargoFood = string.Empty;
                float automatedShipGrowthStock = this.Fleet.GetPropertyValue(SimulationProperties.Ship.AutomatedShipGrowthStock);
                // Food shows only when the fleet's growth stock is positive, followed by the food
                // markup tag.
                if (automatedShipGrowthStock > 0f)
                {
                    cargoFood = string.Format("{0}[foodColored]", automatedShipGrowthStock.ToString(0, false, false));
                }
                // Population on board is totalled per affinity across all ships.
                Dictionary<StaticString, int> cargoPopulations = new Dictionary<StaticString, int>();
                int traitorAmount = 0;
                foreach (Ship ship in Fleet.ShipsIncludingHero)
                {
                    for (int j = 0; j < ship.PopulationOnBoard.Length; j++)
                    {
                        TransitingPopulation transitingPopulation = ship.PopulationOnBoard[j];
                        if (!cargoPopulations.ContainsKey(transitingPopulation.Affinity))
                        {
                            cargoPopulations[transitingPopulation.Affinity] = 0;
                        }
                        cargoPopulations[transitingPopulation.Affinity] += transitingPopulation.Count;
                        for (int q = 0; q < transitingPopulation.TraitorPopulations.Count; q++)
                        {
                            TraitorPopulation traitorPopulation = transitingPopulation.TraitorPopulations[q];
                            // Counts traitor entries, not their size. An entry counts when the
                            // player empire is among its empires, or when it is known and the
                            // fleet is the player's.
                            if (traitorPopulation.Empires.Contains(Gui.PlayerEmpire) || (traitorPopulation.IsKnown && Fleet.Empire == Gui.PlayerEmpire))
                            {
                                traitorAmount++;
                            }
                        }
                    }
                }
                string cargoInhabitants = string.Empty;
                // Affinity groups are joined by spaces as count then symbol, in dictionary
                // enumeration order.
                foreach (KeyValuePair<StaticString, int> item in cargoPopulations)
                {
                    if (!String.IsNullOrEmpty(cargoInhabitants))
                    {
                        cargoInhabitants += " ";
                    }

                    cargoInhabitants += string.Format("{0} {1}", item.Value, Gui.GetSymbolString(item.Key, false, false));
                }

                string result;
                // " + " is placed only when both food and inhabitants are present; otherwise
                // whichever one exists is returned alone.
                if (!String.IsNullOrEmpty(cargoFood) && !String.IsNullOrEmpty(cargoInhabitants))
                {
                    result = cargoFood + " + " + cargoInhabitants;
                }
                else
                {
                    result = cargoFood + cargoInhabitants;
                }

                if (traitorAmount > 0)
                {
                    // The traitor count is added as a localized suffix after the cargo.
                    result = result + " " + Gui.Localize("%PanelFeatureGarrisonTraitorsFormat", traitorAmount.ToString());
                }

                return result;
            }
            return string.Empty;
        }
    }
    public string Destination
    {
        get
        {
            // Falls back to the no-destination key when there is no path or the destination is
            // invalid; the key is returned unlocalized.
            if (this.Fleet.Path != null && this.Fleet.Path.Destination.IsValid)
            {
                IPositioningService positioningService = Cyrotor.Unity.Framework.Services.GetService<IPositioningService>();
                Gui.AssertNotNull(positioningService);
                GameNode gameNode = positioningService.GetGameNode(this.Fleet.Path.Destination);
                Gui.AssertNotNull(gameNode);
                return gameNode.LocalizedName;
            }
            return "%FleetNoDestinationTitle";
        }
    }
    public float ShownMilitaryPowerMultiplier
    {
        get
        {
            // 1 for non-fleets, garrisons without an empire and player-owned ones; allies also get
            // 1 below, and all others get the fleet's property.
            if (this.Fleet == null || this.Empire == null || this.IsPlayerOwner)
            {
                return (float)1;
            }
            IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
            Alliance alliance = allianceRepositoryService.FindAllianceOf(Gui.PlayerEmpire);
            if (alliance != null && alliance.Contains(this.Empire))
            {
                return (float)1;
            }
            return this.Fleet.GetPropertyValue(SimulationProperties.Ship.ShownMilitaryPowerMultiplier);
        }
    }
    public bool HasFakeMilitaryPower
    {
        get
        {
            // The fake-power flag is revealed only to the owner; other viewers always get false.
            if (this.Fleet == null || this.Empire == null || !this.IsPlayerOwner)
            {
                return false;
            }
            return this.Fleet.HasFakeMilitaryPower;
        }
    }
    public float ShownHealthMultiplier
    {
        get
        {
            if (this.Fleet == null || this.Empire == null || this.IsPlayerOwner)
            {
                return (float)1;
            }
            // The same rules as the military power multiplier, but reading the health property.
            IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
            Alliance alliance = allianceRepositoryService.FindAllianceOf(Gui.PlayerEmpire);
            if (alliance != null && alliance.Contains(this.Empire))
            {
                return (float)1;
            }
            return this.Fleet.GetPropertyValue(SimulationProperties.Ship.ShownHealthMultiplier);
        }
    }
    public bool HasFakeHealth
    {
        get
        {
            if (this.Fleet == null || this.Empire == null || !this.IsPlayerOwner)
            {
                return false;
            }
            return this.Fleet.HasFakeHealth;
        }
    }
    public bool ShowIsKamikaze
    {
        get
        {
            if (this.Fleet == null || this.Empire == null || !this.IsPlayerOwner)
            {
                return false;
            }
            return this.Fleet.IsKamikaze;
        }
    }
    public bool ShowHonorFleetBonuses
    {
        get
        {
            if (this.Fleet == null || this.Empire == null || !this.IsPlayerOwner)
            {
                return false;
            }
            return this.Fleet.HasHonorFleetBonuses;
        }
    }
    public string FleetStatus
    {
        get
        {
            // Always empty.
            return string.Empty;
        }
    }
    public bool IsFleet
    {
        get
        {
            return this.Fleet != null;
        }
    }
    public override string Title { get { return this.LocalizedName; } }
    public bool IsInvisible
    {
        get
        {
            return this.IsFleet ? this.Fleet.IsInvisible : false;
        }
    }
    public bool InvisibilityDetected
    {
        get
        {
            return this.IsFleet ? this.Fleet.InvisibilityDetected : false;
        }
    }
    public Dictionary<StaticString, float> GetRangeEfficiencies()
    {
        // Clears the shared buffers so entries from an earlier call or another garrison don't
        // carry over.
        rangeNames.Clear();
        rangeEfficienciesMaxima.Clear();
        Dictionary<StaticString, float> rangeEfficiencies = new Dictionary<StaticString, float>();

        int shipsCount = 0;
        foreach (Ship item in Garrison.ShipsIncludingHero)
        {
            // GuiShip's shared dictionary is cleared before each ship fills it with its own range
            // efficiencies.
            GuiShip.RangeEfficienciesDictionary.Clear();
            item.ComputeRangeEfficiencies(GuiShip.RangeEfficienciesDictionary);
            foreach (KeyValuePair<StaticString, float> rangeEfficiency in GuiShip.RangeEfficienciesDictionary)
            {
                if (!rangeNames.Contains(rangeEfficiency.Key))
                {
                    rangeNames.Add(rangeEfficiency.Key);
                    rangeEfficienciesMaxima.Add(rangeEfficiency.Key, 0);
                    rangeEfficiencies.Add(rangeEfficiency.Key, 0);
                }
                // A weighted average: each ship's efficiency at a range is weighted by its
                // offensive military power, e.g. power 100 at 0.8 and power 300 at 0.4 give
                // (80+120)/400 = 0.5.
                rangeEfficienciesMaxima[rangeEfficiency.Key] += item.GetPropertyValue(SimulationProperties.ShipModule.OffensiveMilitaryPower);
                rangeEfficiencies[rangeEfficiency.Key] += rangeEfficiency.Value * item.GetPropertyValue(SimulationProperties.ShipModule.OffensiveMilitaryPower);
            }
            shipsCount++;
        }

        for (int i = 0; i < rangeNames.Count; i++)
        {
            // Ranges with zero total weight skip the division and keep their raw sum.
            if (rangeEfficienciesMaxima[rangeNames[i]] > 0)
            {
                rangeEfficiencies[rangeNames[i]] = rangeEfficiencies[rangeNames[i]] / rangeEfficienciesMaxima[rangeNames[i]];
            }
        }

        return rangeEfficiencies;
    }

    public virtual IEnumerable<GuiShip> GetGuiShips(bool includeHero = false)
    {
        // The hero comes first when requested, except in hangars; then the regular ships follow. A
        // new GuiShip is made for each item on every enumeration.
        if (includeHero && !(this.Garrison is Hangar) && this.Garrison.HeroShip != null)
        {
            yield return new GuiShip(this.Garrison.HeroShip);
        }
        if (this.Garrison.Ships != null)
        {
            for (int i = 0; i < this.Garrison.Ships.Count; i++)
            {
                yield return new GuiShip(this.Garrison.Ships[i]);
            }
        }
        yield break;
    }
}
