/*
 * Holds part of the DepartmentOfDefense agency: the table of orders it processes, shared static
 * settings, deferred fleet docking, the processor that builds a fleet from ship design names, and
 * two nested helpers. Docking uses the fleetsWaitingToBeDocked list.
 * VisibilityService_ServerVisibilityUpdated drains the list by posting OrderFinishDockingFleet for
 * each visible fleet. OnOrderFinishDockingFleetProcessed puts a fleet back on the list when that
 * order fails, so a later visibility update retries it. The fleet processor creates the fleet, its
 * designs and ships, an optional hero and minigame team, then fills each ship's manpower.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion

// Each attribute pairs an order type with a name, and the name matches the start of its processor
// method, as with CreateFleetFromShipDesignName and CreateFleetFromShipDesignNameProcessor below.
[OrderProcessor(typeof(OrderBindPlayToDeckSlot), "BindPlayToDeckSlot")]
[OrderProcessor(typeof(OrderBlockManpowerEmptyEvents), "BlockManpowerEmptyEvents")]
[OrderProcessor(typeof(OrderCreateAndApplyShipDesign), "CreateAndApplyShipDesign")]
[OrderProcessor(typeof(OrderCreateFleet), "CreateFleet")]
[OrderProcessor(typeof(OrderCreateFleetFromHero), "CreateFleetFromHero")]
[OrderProcessor(typeof(OrderCreateFleetFromShipDesignName), "CreateFleetFromShipDesignName")]
[OrderProcessor(typeof(OrderCreateFleetsFromGarrison), "CreateFleetsFromGarrison")]
[OrderProcessor(typeof(OrderCreateShip), "CreateShip")]
[OrderProcessor(typeof(OrderCreateShipDesign), "CreateShipDesign")]
[OrderProcessor(typeof(OrderDeleteShipDesign), "DeleteShipDesign")]
[OrderProcessor(typeof(OrderDisbandShips), "DisbandShips")]
[OrderProcessor(typeof(OrderFinishDockingFleet), "FinishDockingFleet")]
[OrderProcessor(typeof(OrderManageManpower), "ManageManpower")]
[OrderProcessor(typeof(OrderMergeFleets), "MergeFleets")]
[OrderProcessor(typeof(OrderRenameFleet), "RenameFleet")]
[OrderProcessor(typeof(OrderRenameShip), "RenameShip")]
[OrderProcessor(typeof(OrderRepairShips), "RepairShips")]
[OrderProcessor(typeof(OrderRetrofitMinorFleet), "RetrofitMinorFleet")]
[OrderProcessor(typeof(OrderRetrofitShips), "RetrofitShips")]
[OrderProcessor(typeof(OrderScrapShips), "ScrapShips")]
[OrderProcessor(typeof(OrderSelectGroundBattleOutcome), "SelectGroundBattleOutcome")]
[OrderProcessor(typeof(OrderSendAutomatedShip), "SendAutomatedShip")]
[OrderProcessor(typeof(OrderTransferShips), "TransferShips")]
[OrderProcessor(typeof(OrderUnbindPlayFromDeckSlot), "UnbindPlayFromDeckSlot")]
[OrderProcessor(typeof(OrderUnlockShipDesign), "UnlockShipDesign")]
[OrderProcessor(typeof(OrderUpdatePlayDeck), "UpdatePlayDeck")]
[OrderProcessor(typeof(OrderUpgradeStartingShips), "UpgradeStartingShips")]
[OrderProcessor(typeof(OrderWreckMothership), "WreckMothership")]
public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
    public enum ShipDesignState
    {
        Available,
        Outdated,
    }

    #region Static fields

    // A single troop type weight may range from 0 up to float.MaxValue, while the total of the
    // weights has its own floor of 1.
    public static readonly float TroopTypeMinimalWeight = 0f;

    public static readonly float TroopTypeMaximalWeight = float.MaxValue;

    public static readonly float TroopTypeMinimalTotalWeight = 1f;

    // Format string with one slot placed before "WeightCost", so an argument "X" gives a path
    // ending in "XWeightCost".
    private static readonly string CostFormulaPath = "Gameplay/Empire/Agencies/DepartmentOfDefense/{0}WeightCost";

    // The two arguments are joined directly after "ManpowerUpgrade" with no separator, so "A" and
    // "B" give "ManpowerUpgradeAB".
    private static readonly string UpgradeNameFormat = "ManpowerUpgrade{0}{1}";

    private static readonly StaticString LowManpowerRelativeThresholdPath = "Gameplay/Empire/Agencies/DepartmentOfDefense/LowManpowerRelativeThreshold";

    private static readonly StaticString LowManpowerRelativeHisteresisPath = "Gameplay/Empire/Agencies/DepartmentOfDefense/LowManpowerRelativeHisteresis";

    private static readonly StaticString EmpireVarName = "Empire";

    // Unlike the fields around it, this name and the class below are not readonly and can be
    // reassigned.
    private static StaticString phantomGarrisonName = "PhantomGarrison";

    private static StaticString phantomGarrisonClass = "ClassPhantomGarrison";

    public static readonly StaticString MilitaryGameplayUnlockDescriptorName = "TechnologyMilitaryGameplay";

    private static readonly StaticString HasMothershipsTag = "AffinityVampirilis";

    // Static, so every DepartmentOfDefense instance shares this one list.
    private static readonly List<StaticString> uniqueRolesCache = new List<StaticString>();

    #endregion

    #region Private methods

    // ReSharper disable once UnusedMember.Local
    private void VisibilityService_ServerVisibilityUpdated()
    {
        // Returns early when no fleet is queued, which skips the service lookup.
        if (fleetsWaitingToBeDocked.Count <= 0)
        {
            return;
        }

        // The "as" cast yields null if the end-turn service does not implement IEndTurnControl,
        // and the assert catches that case.
        IEndTurnControl endTurnControl = Services.GetService<IEndTurnService>() as IEndTurnControl;
        Game.AssertNotNull(endTurnControl);
        // Docking is finished only in these three client states. In any other state the queue is
        // left as it is for a later update.
        if (!(endTurnControl.LastGameClientState is GameClientState_Turn_Main) &&
            !(endTurnControl.LastGameClientState is GameClientState_Turn_Finished) &&
            !(endTurnControl.LastGameClientState is GameClientState_GameLaunchedAndReady))
        {
            return;
        }

        // Walks backwards so that RemoveAt(i) only shifts entries already visited.
        for (int i = fleetsWaitingToBeDocked.Count - 1; i >= 0; --i)
        {
            GameEntityGUID fleetGuid = fleetsWaitingToBeDocked[i];

            Fleet fleet = this.GetFleetByGUID(fleetGuid);
            // Drops entries whose fleet no longer exists or is destroyed, so they are not retried
            // forever.
            if (fleet == null || fleet.IsDestroyed)
            {
                fleetsWaitingToBeDocked.RemoveAt(i);
            }
            else if (fleet.VisibilityActive)
            {
                // Removed from the queue as soon as the order is posted. If the order fails,
                // OnOrderFinishDockingFleetProcessed adds the fleet back. A fleet that exists but
                // is not yet visible stays queued.
                Order order = new OrderFinishDockingFleet(empire.Index, fleetGuid);
                empire.PlayerControllers.Server.PostOrder(order, OnOrderFinishDockingFleetProcessed);
                fleetsWaitingToBeDocked.RemoveAt(i);
            }
        }
    }

    // Only logs a failure, and only when the fleet still exists. Nothing is re-queued here, unlike
    // the docking callback.
    private void OnFinishSpawningInvisibleFleetOrderProcessed(object sender, TicketRaisedEventArgs e)
    {
        if (e.Result != PostOrderResponse.Processed)
        {
            var order = e.Order as OrderFinishSpawningInvisibleFleet;
            if (GetFleetByGUID(order.InitiatorGUID) != null)
            {
                Game.LogError("Failed to finish spawning invisible Fleet#{0}. It will be permanently invisible and may cause other issues...", order.InitiatorGUID);
            }
        }
    }

    // On a failed docking order, puts the fleet back on fleetsWaitingToBeDocked so the next
    // visibility update posts the order again. Fleets that have disappeared are not re-queued.
    private void OnOrderFinishDockingFleetProcessed(object sender, TicketRaisedEventArgs e)
    {
        if (e.Result != PostOrderResponse.Processed)
        {
            var order = e.Order as OrderFinishDockingFleet;
            if (GetFleetByGUID(order.FleetGUID) != null)
            {
                Game.LogError("Failed to finish docking Fleet#{0}", order.FleetGUID);
                fleetsWaitingToBeDocked.Add(order.FleetGUID);
            }
        }
    }

    // Coroutine that yields no values and exits through yield break on any failure.
    // ShipDesignGUIDs and ShipDesignModels are read in parallel with ShipDesigns. ShipGUIDs must
    // hold at least as many entries as the sum of all amounts.
    private IEnumerator CreateFleetFromShipDesignNameProcessor(OrderCreateFleetFromShipDesignName order)
    {
        if (!order.FleetGUID.IsValid)
        {
            Game.LogWarning("The fleet GUID is not valid");
            yield break;
        }

        Fleet fleet = this.CreateFleet(order.FleetGUID, order.Position);
        fleet.EmpireStateAtCreation = order.FleetMinorStateAtCreation;
        SimulationDescriptor alwaysInSameFleetDescriptor = null;

        // j is a running index into order.ShipGUIDs across all designs. With amounts 2 and 3, the
        // first design uses entries 0–1 and the second uses entries 2–4.
        int j = 0;
        // Loop across distinct Ship Designs
        for (int k = 0; k < order.ShipDesigns.Length; k++)
        {
            OrderCreateFleetFromShipDesignName.NameAndAmount name = order.ShipDesigns[k];
            ShipDesign shipDesignByDefinitionName = null;
            GameEntityGUID key = order.ShipDesignGUIDs[k];
            uint shipDesignModel = order.ShipDesignModels[k];
            // An invalid design GUID means reusing an available design found by name. A valid GUID
            // creates a new design with that GUID and model, then registers and adds it.
            if (!key.IsValid)
            {
                shipDesignByDefinitionName = GetShipDesignByDefinitionName(this.AvailableShipDesigns, name.Name);
            }
            else
            {
                shipDesignByDefinitionName = this.CreateShipDesignFromDefinitionName(key, shipDesignModel, 0u, name.Name);
                this.RegisterShipDesign(shipDesignByDefinitionName);
                this.AddShipDesign(shipDesignByDefinitionName);
            }

            if (shipDesignByDefinitionName == null)
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid ShipDesign.", new object[]
                {
                    this.empire,
                    order.GetType()
                });
                yield break;
            }

            int l = 0;
            // Create individual Ships
            while (l < name.Amount)
            {
                // True only for the last ship of the last design, and the negated value is what
                // gets passed. With amounts 2 and 3, only k=1, l=2 gives true.
                bool hasGarrison = k == order.ShipDesigns.Length - 1 && l == name.Amount - 1;
                Ship ship = this.CreateShipInGarrison(order.ShipGUIDs[j], shipDesignByDefinitionName, fleet, !hasGarrison);
                ship.ComputeIndustryCost(this.empire);
                if (order.LockShipsInTheFleet)
                {
                    // The descriptor is resolved once, on the first ship, and reused for every
                    // later ship.
                    if (alwaysInSameFleetDescriptor == null)
                    {
                        var alwaysInSameFleetReference = new SimulationDescriptorReference("AlwaysInSameFleet");
                        // The same variable is passed by ref and also assigned from the return
                        // value.
                        alwaysInSameFleetDescriptor = SimulationDescriptorReference.GetSimulationDescriptorFromXmlReference(alwaysInSameFleetReference, ref alwaysInSameFleetDescriptor);
                    }
                    ship.AddDescriptor(alwaysInSameFleetDescriptor);
                }

                this.BoardPopulationOnShip(ship, fleet);
                l++;
                // j advances with l, so it keeps counting across the outer loop.
                j++;
            }
        }

        // Without a name in the order, the fleet keeps the name it was given when CreateFleet made
        // it.
        if (!StaticString.IsNullOrEmpty(order.FleetName))
        {
            fleet.LocalizedName = Gui.Localize(order.FleetName);
        }

        // The hero is created, recruited and tied to the fleet only after all ships exist. An
        // unknown hero definition aborts the processor at this point.
        if (!StaticString.IsNullOrEmpty(order.HeroDefinitionName))
        {
            DepartmentOfEducation agency = this.empire.GetAgency<DepartmentOfEducation>();
            Game.AssertNotNull(agency);
            IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>();
            Game.AssertNotNull(database);

            HeroDefinition heroDefinition;
            if (!database.TryGetValue(order.HeroDefinitionName, out heroDefinition))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve HeroDefinition {2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.HeroDefinitionName
                });
                yield break;
            }

            Hero hero = agency.CreateHero(heroDefinition, order.HeroGUID, order.HeroShipGUID, order.HeroShipDesignGUID, order.HeroShipModel);
            agency.RecruitHero(hero);
            hero.SetRole(new HeroRole(fleet));
        }

        // Optional step, skipped when the order carries no valid minigame GUID.
        if (order.MinigameGUID.IsValid)
        {
            Minigame minigame;
            if (!this.gameEntityRepositoryService.Target.TryGetValue(order.MinigameGUID, out minigame))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
                {
                    this.GetType(),
                    order.GetType(),
                    order.MinigameGUID
                });
                yield break;
            }
            MinigameTeam team = minigame.GetTeam(order.MinigameTeamName);
            if (team == null)
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} has no team '{3}'", new object[]
                {
                    this.GetType(),
                    order.GetType(),
                    minigame,
                    order.MinigameTeamName
                });
                yield break;
            }

            fleet.SetMinigameTeam(order.MinigameGUID, team);
        }

        // Runs after the hero step, so the hero's ship is included. Each ship's manpower stock is
        // set to its maximum.
        foreach (Ship ship2 in fleet.ShipsIncludingHero)
        {
            float propertyValue = ship2.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
            ship2.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, propertyValue);
        }

        // A single refresh after all changes, so the empire picks up the new fleet, ships and
        // properties.
        this.empire.Refresh(false);
    }
    #endregion

    #region IBattleActionProvider implementation

    private static List<StaticString> battleActionsSerializationList = new List<StaticString>();

    #endregion

    // ReSharper disable once ClassNeverInstantiated.Local
    // ReSharper disable once UnusedMember.Local
    private class ManpowerRefillableEntity
    {
        private StaticString refillRatePropertyName;

        private SimulationObjectWrapper entity;

        /// <summary>
        /// The refill room is the missing manpower, capped by the maximum rate and floored at 0.
        /// With stock 80, maximum 100 and rate 30, min(30, 20) = 20. A stock above its maximum
        /// gives 0.
        /// </summary>
        public ManpowerRefillableEntity(Ship ship)
        {
            this.entity = ship;
            this.refillRatePropertyName = SimulationProperties.Ship.ShipManpowerRefillRate;

            float manpower = ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
            float maximalManpower = ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
            float maximalRefillRate = ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpowerRefillRate);

            this.MaximumManpowerRefillRate = Math.Max(0f, Math.Min(maximalRefillRate, maximalManpower - manpower));
        }

        /// <summary>
        /// Same clamp as the Ship constructor, using the star system's properties.
        /// </summary>
        public ManpowerRefillableEntity(ColonizedStarSystem colonizedStarSystem)
        {
            this.entity = colonizedStarSystem;
            this.refillRatePropertyName = SimulationProperties.StarSystem.SystemManpowerRefillRate;

            float manpower = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
            float maximalManpower = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower);
            float maximalRefillRate = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpowerRefillRate);

            this.MaximumManpowerRefillRate = Math.Max(0f, Math.Min(maximalRefillRate, maximalManpower - manpower));
        }

        /// <summary>
        /// Same clamp again, using the citadel's properties.
        /// </summary>
        public ManpowerRefillableEntity(Citadel citadel)
        {
            this.entity = citadel;
            this.refillRatePropertyName = SimulationProperties.Citadel.CitadelManpowerRefillRate;

            float manpower = citadel.GetPropertyValue(SimulationProperties.Citadel.CitadelManpowerStock);
            float maximalManpower = citadel.GetPropertyValue(SimulationProperties.Citadel.MaximumCitadelManpower);
            float maximalRefillRate = citadel.GetPropertyValue(SimulationProperties.Citadel.MaximumCitadelManpowerRefillRate);

            MaximumManpowerRefillRate = Math.Max(0f, Math.Min(maximalRefillRate, maximalManpower - manpower));
        }

        /// <summary>
        /// Set by the caller. It is written to the entity only when ApplyLocalManpowerRefillRate
        /// runs.
        /// </summary>
        public float ManpowerRefillRate { get; set; }

        public float MaximumManpowerRefillRate { get; private set; }

        /// <summary>
        /// Writes the rate to whichever property the constructor chose, then refreshes the entity
        /// so the simulation sees the new value.
        /// </summary>
        public void ApplyLocalManpowerRefillRate()
        {
            this.entity.SetPropertyBaseValue(this.refillRatePropertyName, this.ManpowerRefillRate);
            this.entity.Refresh(false);
        }
    }

    // Counts how often a play was selected and when. Its ordering puts the most recent selection
    // first.
    public struct PlaySelectionCounter : ISerializable, IComparable<PlaySelectionCounter>
    {
        public StaticString PlayName;

        public int SelectionsCount;

        public double LastSelectionTime;

        public PlaySelectionCounter(StaticString playName, int selectionCount)
        {
            this.PlayName = playName;
            this.SelectionsCount = selectionCount;
            // The timestamp is the number of seconds between DateTime.MinValue and the current
            // local time.
            TimeSpan span = DateTime.Now - DateTime.MinValue;
            this.LastSelectionTime = span.TotalSeconds;
        }

        public PlaySelectionCounter(StaticString playName): this(playName, 1)
        {
        }

        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            // PlayName is cast to string for the serializer, and the result is assigned back, so
            // the same line works for both writing and reading.
            this.PlayName = serializer.SerializeAttribute("PlayName", (string)this.PlayName);
            this.SelectionsCount = serializer.SerializeAttribute("SelectionsCount", this.SelectionsCount);
            this.LastSelectionTime = serializer.SerializeAttribute("LastSelectionTime", LastSelectionTime);
        }

        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
        }

        /// <summary>
        /// The comparison is reversed, so sorting is descending by time. Times 10 and 20 sort as 20
        /// first.
        /// </summary>
        public int CompareTo(PlaySelectionCounter other)
        {
            return other.LastSelectionTime.CompareTo(this.LastSelectionTime);
        }
    }
}
