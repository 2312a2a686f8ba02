/*
 * Validates and carries out the defense agency's ship and fleet orders: creating ships and ship
 * designs, deleting designs, disbanding ships into hangars, finishing docking, manpower
 * operations, merging fleets, renaming, and repairing. Most orders have a bool preprocessor that
 * checks the order against the current game state and fills in derived fields such as a new GUID,
 * model and revision numbers, a cost array or a chosen destination fleet. A matching coroutine
 * processor then reads those fields, fetches the entities again from the entity repository and
 * applies the change. Processors stop with an error log when a lookup fails, and several raise
 * events through IEventService once the change is complete.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Corale.Colore.Core;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

// The name in each OrderProcessor attribute matches the prefix of the Preprocessor and Processor
// methods in this file, such as CreateShipDesign with CreateShipDesignPreprocessor and
// CreateShipDesignProcessor. CreateShip has only a processor here.
[Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderBindPlayToDeckSlot), "BindPlayToDeckSlot"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderBlockManpowerEmptyEvents), "BlockManpowerEmptyEvents"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderCreateAndApplyShipDesign), "CreateAndApplyShipDesign"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderCreateFleet), "CreateFleet"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderCreateFleetsFromGarrison), "CreateFleetsFromGarrison"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderCreateFleetFromHero), "CreateFleetFromHero"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderCreateFleetFromShipDesignName), "CreateFleetFromShipDesignName"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderCreateShip), "CreateShip"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderCreateShipDesign), "CreateShipDesign"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderDeleteShipDesign), "DeleteShipDesign"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderDisbandShips), "DisbandShips"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderFinishDockingFleet), "FinishDockingFleet"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderManageManpower), "ManageManpower"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderMergeFleets), "MergeFleets"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderRenameFleet), "RenameFleet"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderRenameShip), "RenameShip"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderRepairShips), "RepairShips"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderRetrofitMinorFleet), "RetrofitMinorFleet"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderRetrofitShips), "RetrofitShips"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderScrapShips), "ScrapShips"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderSelectGroundBattleOutcome), "SelectGroundBattleOutcome"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderSendAutomatedShip), "SendAutomatedShip"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderTransferShips), "TransferShips"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderUnbindPlayFromDeckSlot), "UnbindPlayFromDeckSlot"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderUnlockShipDesign), "UnlockShipDesign"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderUpdatePlayDeck), "UpdatePlayDeck"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderUpgradeStartingShips), "UpgradeStartingShips"), Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderWreckMothership), "WreckMothership")] public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main> {
    #region Methods

    // Builds a ship from an existing design inside a given garrison. The garrison is looked up
    // through the service locator, while the design comes from the cached
    // gameEntityRepositoryService target. Both must resolve to entities of the right type, or the
    // coroutine ends without creating anything.
    private System.Collections.IEnumerator CreateShipProcessor(OrderCreateShip order)
    {
        // Both GUIDs come from the order itself, so they are checked before any repository lookup.
        if (!order.ShipGUID.IsValid) {
            Game.LogWarning("Preprocessor failed: The ship GUID is not valid.");
            yield break;
        }
        if (!order.ShipDesignGUID.IsValid) {
            Game.LogWarning("Preprocessor failed: The ship design GUID is invalid");
            yield break;
        }
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        IGameEntity entity;
        if (!service.TryGetValue(order.GarrisonGUID, out entity)) {
            Game.LogError("Processor failed: The garrison couldn't be fetched from the entity repository.");
            yield break;
        }
        // TryGetValue only proves the GUID exists; the cast rejects entities of another type that
        // share the lookup.
        Garrison garrison = entity as Garrison;
        if (garrison == null) {
            Game.LogError("Processor failed: The garrison game entity is not a Garrison.");
            yield break;
        }
        IGameEntity designEntity = null;
        if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipDesignGUID, out designEntity)) {
            Game.LogError("Processor failed: Could not retrieve ship design from repository.");
            yield break;
        }
        ShipDesign shipDesign = designEntity as ShipDesign;
        if (shipDesign == null) {
            Game.LogError("Processor failed: The ship design entity is not of type ShipDesign.");
            yield break;
        }
        // The ship has to exist in the garrison before its industry cost is computed for this
        // empire and population is boarded onto it from that same garrison.
        Ship ship = this.CreateShipInGarrison(order.ShipGUID, shipDesign, garrison, false, true);
        ship.ComputeIndustryCost(this.empire);
        this.BoardPopulationOnShip(ship, garrison);
        IEventService eventService = Services.GetService<IEventService>();
        // EventShipConstructed is raised last, so listeners see the ship with its cost and boarded
        // population already set.
        eventService.Notify(new EventShipConstructed(base.Empire as Empire, ship));
        yield break;
    }

    // Completes a new design order before processing. It writes a freshly generated GUID and the
    // model and revision numbers into the order, so the processor uses exactly these values. It
    // also rejects hull or role names that the databases do not know.
    private bool CreateShipDesignPreprocessor(OrderCreateShipDesign order)
    {
        order.ShipDesignGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
        if (!order.ShipDesignGUID.IsValid) {
            Game.LogError("The ship design GUID generation failed");
            return false;
        }
        // With no model given, the design starts a new model. NextModel++ hands out the current
        // counter value and then advances it, so the next new design gets the next number, with
        // revision 0 and displayed revision 1.
        if (order.Model == ShipDesign.ModelInvalid) {
            order.Model = ShipDesign.NextModel++;
            order.Revision = 0u;
            order.DisplayedRevision = 1u;
        }
        else {
            // For an existing model, the latest available design of that model sets the numbers.
            // Example: a design at revision 2 and displayed revision 3 gives revision 3 and
            // displayed revision 3, or displayed revision 4 when IncrementDisplayedRevision is
            // set. If no available design has that model, the numbers restart at 0 and 1.
            ShipDesign shipDesignByModel = GetShipDesignByModel(this.availableShipDesigns, order.Model);
            if (shipDesignByModel != null) {
                order.Revision = shipDesignByModel.Revision + 1u;
                order.DisplayedRevision = shipDesignByModel.DisplayedRevision + (order.IncrementDisplayedRevision ? 1u : 0u);
            }
            else {
                order.Revision = 0u;
                order.DisplayedRevision = 1u;
            }
        }
        // The hull check runs only when the hull database is present; with no database, any hull
        // name passes.
        IDatabase<HullDefinition> hullDatabase = Databases.GetDatabase<HullDefinition>(false);
        if (hullDatabase != null) {
            HullDefinition hullDefinition = null;
            if (!hullDatabase.TryGetValue(order.HullName, out hullDefinition)) {
                Game.LogError("The hull {0} could not be found", new object[] {
                    order.HullName
                });
                return false;
            }
        }
        // The role name gets the same treatment: it is checked only when the role database exists.
        IDatabase<ShipRoleDefinition> roleDatabase = Databases.GetDatabase<ShipRoleDefinition>(false);
        if (roleDatabase != null) {
            ShipRoleDefinition shipRoleDefinition = null;
            if (!roleDatabase.TryGetValue(order.RoleName, out shipRoleDefinition)) {
                Game.LogError("The role {0} could not be found", new object[] {
                    order.RoleName
                });
                return false;
            }
        }
        return true;
    }

    // Creates the design from the order fields that the preprocessor filled in, lays it out from
    // the hull, the role and the order's layout, and keeps it only if the result is valid.
    private System.Collections.IEnumerator CreateShipDesignProcessor(OrderCreateShipDesign order)
    {
        if (!order.ShipDesignGUID.IsValid) {
            Game.LogWarning("The ship design GUID is not valid");
            yield break;
        }
        HullDefinition hullDefinition = null;
        IDatabase<HullDefinition> hullDatabase = Databases.GetDatabase<HullDefinition>(false);
        // The lookup is repeated here to obtain the definition object itself. When the database is
        // missing, hullDefinition stays null and is passed to SetLayout as null.
        if (hullDatabase != null && !hullDatabase.TryGetValue(order.HullName, out hullDefinition)) {
            Game.LogWarning("The hull {0} could not be found", new object[] {
                order.HullName
            });
            yield break;
        }
        ShipRoleDefinition shipRoleDefinition = null;
        IDatabase<ShipRoleDefinition> roleDatabase = Databases.GetDatabase<ShipRoleDefinition>(false);
        // The same applies to the role: with no role database, shipRoleDefinition reaches
        // SetLayout as null.
        if (roleDatabase != null && !roleDatabase.TryGetValue(order.RoleName, out shipRoleDefinition)) {
            Game.LogWarning("The role {0} could not be found", new object[] {
                order.RoleName
            });
            yield break;
        }
        // Model, revision and displayed revision come straight from the order, as computed by
        // CreateShipDesignPreprocessor.
        ShipDesign shipDesign = this.CreateShipDesign(order.ShipDesignGUID, order.Model, order.Revision, order.DisplayedRevision);
        shipDesign.UserName = order.UserName;
        shipDesign.DefaultName = order.DefaultName;
        shipDesign.Tags = order.Tags;
        shipDesign.Hidden = order.Hidden;
        shipDesign.Editable = order.Editable;
        shipDesign.SetLayout(hullDefinition, shipRoleDefinition, order.Layout);
        // An invalid design is disposed at once and is never registered, added or announced.
        if (!shipDesign.IsValid) {
            Game.LogWarning("The created ship design is not valid");
            shipDesign.Dispose();
        }
        else {
            // The design is registered first, then added to the empire's designs as Available, and
            // only then is EventShipDesignCreated raised.
            this.RegisterShipDesign(shipDesign);
            this.AddShipDesign(shipDesign, DepartmentOfDefense.ShipDesignState.Available);
            IEventService service = Services.GetService<IEventService>();
            // The event is skipped without error when no event service is available.
            if (service != null) {
                service.Notify(new EventShipDesignCreated(this.empire, shipDesign));
            }
        }
        yield break;
    }

    // Accepts deletion only for a design that exists in the ship design repository and is in this
    // empire's AvailableShipDesigns.
    private bool DeleteShipDesignPreprocessor(OrderDeleteShipDesign order)
    {
        if (!order.ShipDesignGUID.IsValid) {
            Game.LogError("The ship design GUID is not valid");
            return false;
        }
        IShipDesignRepositoryService service = Services.GetService<IShipDesignRepositoryService>();
        ShipDesign requestedShipDesign;
        if (!service.TryGetValue(order.ShipDesignGUID, out requestedShipDesign)) {
            Game.LogError("The ship design couldn't be fetched from the repository.");
            return false;
        }
        // This membership test is the ownership rule for deletion: a design from another empire
        // fails here.
        if (!this.AvailableShipDesigns.Contains(requestedShipDesign)) {
            Game.LogError("The ship design is not owned by the empire that requested he destruction.");
            return false;
        }
        return true;
    }

    // Removes the design after fetching it again by GUID. It does not repeat the ownership check,
    // so it relies on the preprocessor having passed.
    private System.Collections.IEnumerator DeleteShipDesignProcessor(OrderDeleteShipDesign order)
    {
        IShipDesignRepositoryService service = Services.GetService<IShipDesignRepositoryService>();
        ShipDesign shipDesign;
        if (!service.TryGetValue(order.ShipDesignGUID, out shipDesign)) {
            Game.LogError("The ship design couldn't be fetched from the repository.");
            yield break;
        }
        this.RemoveShipDesign(shipDesign);
        yield break;
    }

    // Rejects the whole order if any listed ship breaks a rule. Each ship must have a valid GUID,
    // resolve to a Ship, be neither a HeroShip nor a Mothership, and sit in a fleet that
    // CanDisbandFleet accepts. That fleet must also orbit a star system colonized by this empire
    // that has a hangar.
    private bool DisbandShipsPreprocessor(OrderDisbandShips order)
    {
        // An empty list fails here, so the processor never sees an order with no ships.
        if (order.ShipsGUID.Length == 0) {
            Game.LogWarning("[{0}] {1} preprocessor failed because there is no ships to disband.", new object[] {
                this.empire,
                order.GetType()
            });
            return false;
        }
        for (int i = 0; i < order.ShipsGUID.Length; i++) {
            if (!order.ShipsGUID[i].IsValid) {
                Game.LogWarning("[{0}] {1} preprocessor failed: Ship GUID is not valid.", new object[] {
                    this.empire,
                    order.GetType()
                });
                return false;
            }
            IGameEntity gameEntity;
            if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipsGUID[i], out gameEntity)) {
                Game.LogWarning("[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] {
                    this.empire,
                    order.GetType(),
                    order.ShipsGUID[i]
                });
                return false;
            }
            Ship ship = gameEntity as Ship;
            if (ship == null) {
                Game.LogWarning("[{0}] {1} preprocessor failed: {2} is not a Ship.", new object[] {
                    this.empire,
                    order.GetType(),
                    ship
                });
                return false;
            }
            // Hero ships and motherships cannot be moved into a hangar, even when their fleet
            // could otherwise be disbanded.
            if (ship is HeroShip || ship is Mothership) {
                Game.LogWarning("[{0}] {1} preprocessor failed: Moving {2} into a hangar is illegal.", new object[] {
                    this.empire,
                    order.GetType(),
                    ship
                });
                return false;
            }
            Fleet fleet;
            // The ship's garrison must be a Fleet; a ship held in any other kind of garrison is
            // refused.
            if ((fleet = (ship.Garrison as Fleet)) == null) {
                Game.LogWarning("[{0}] {1} preprocessor failed: {2} is not in a fleet.", new object[] {
                    this.empire,
                    order.GetType(),
                    ship
                });
                return false;
            }
            FailureInfo failureInfo;
            if (!this.CanDisbandFleet(fleet, out failureInfo)) {
                Game.LogWarning("[{0}] {1} preprocessor failed: {2}", new object[] {
                    this.empire,
                    order.GetType(),
                    failureInfo
                });
                return false;
            }
            // The fleet's position is reduced to its orbit node, and that node's position is used
            // to find this empire's colonized system there.
            GameNode orbit = fleet.Position.GetOrbit();
            ColonizedStarSystem colonizedStarSystem;
            // The bool result of TryGetValue is not used; the null test on the out value below
            // decides instead.
            this.colonizedStarSystemRepositoryService.Target.TryGetValue(this.empire, orbit.NodePosition, out colonizedStarSystem);
            if (colonizedStarSystem == null) {
                Game.LogWarning("[{0}] {1} preprocessor failed: {2} is not orbiting a colonized star system.", new object[] {
                    this.empire,
                    order.GetType(),
                    fleet
                });
                return false;
            }
            // A colonized system alone is not enough: it also needs a hangar to receive the ships.
            Garrison hangar = this.GetHangar<ColonizedStarSystem>(colonizedStarSystem);
            if (hangar == null) {
                Game.LogWarning("[{0}] {1} preprocessor failed: {2} has no hangar.", new object[] {
                    this.empire,
                    order.GetType(),
                    colonizedStarSystem
                });
                return false;
            }
        }
        return true;
    }

    // Works in two passes. The first pass checks every ship again and records its destination
    // hangar, plus how many ships leave each fleet. The second pass moves the ships. Because
    // nothing moves until every ship has passed, a failure in the first pass leaves all fleets
    // unchanged.
    private System.Collections.IEnumerator DisbandShipsProcessor(OrderDisbandShips order)
    {
        // The mapping is keyed by ship, so a ship GUID listed twice makes Dictionary.Add throw
        // ArgumentException.
        Dictionary<Ship, Hangar> toDisbandDestinationMapping = new Dictionary<Ship, Hangar>();
        // Counts ships per source fleet GUID. In the second pass this shows which removal is the
        // last one from each fleet.
        Dictionary<GameEntityGUID, int> disbandedCountPerFleet = new Dictionary<GameEntityGUID, int>();
        for (int i = 0; i < order.ShipsGUID.Length; i++) {
            if (!order.ShipsGUID[i].IsValid) {
                Game.LogError("[{0}] {1} processor failed: Ship GUID is not valid.", new object[] {
                    this.empire,
                    order.GetType()
                });
                yield break;
            }
            Ship ship;
            if (!this.gameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsGUID[i], out ship)) {
                Game.LogError("[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[] {
                    this.empire,
                    order.GetType(),
                    order.ShipsGUID[i]
                });
                yield break;
            }
            if (ship is HeroShip || ship is Mothership) {
                Game.LogError("[{0}] {1} processor failed: Moving {2} into a hangar is illegal.", new object[] {
                    this.empire,
                    order.GetType(),
                    ship
                });
                yield break;
            }
            Fleet fleet;
            if ((fleet = (ship.Garrison as Fleet)) == null) {
                Game.LogError("[{0}] {1} processor failed: {2} is not in a fleet.", new object[] {
                    this.empire,
                    order.GetType(),
                    ship
                });
                yield break;
            }
            FailureInfo failureInfo;
            if (!this.CanDisbandFleet(fleet, out failureInfo)) {
                Game.LogError("[{0}] {1} processor failed: {2}", new object[] {
                    this.empire,
                    order.GetType(),
                    failureInfo
                });
                yield break;
            }
            GameNode orbit = fleet.Position.GetOrbit();
            ColonizedStarSystem colonizedStarSystem;
            this.colonizedStarSystemRepositoryService.Target.TryGetValue(this.empire, orbit.NodePosition, out colonizedStarSystem);
            if (colonizedStarSystem == null) {
                Game.LogError("[{0}] {1} processor failed: {2} is not orbiting a colonized star system.", new object[] {
                    this.empire,
                    order.GetType(),
                    fleet
                });
                yield break;
            }
            Hangar hangar = this.GetHangar<ColonizedStarSystem>(colonizedStarSystem);
            if (hangar == null) {
                Game.LogError("[{0}] {1} processor failed: {2} has no hangar.", new object[] {
                    this.empire,
                    order.GetType(),
                    colonizedStarSystem
                });
                yield break;
            }
            toDisbandDestinationMapping.Add(ship, hangar);
            if (!disbandedCountPerFleet.ContainsKey(ship.Garrison.GUID)) {
                disbandedCountPerFleet.Add(ship.Garrison.GUID, 0);
            }
            // Example: three ships from fleet A and one from fleet B give A=3 and B=1.
            disbandedCountPerFleet[ship.Garrison.GUID]++;
        }
        // totalShipCount counts down so that the final move of the whole order can be recognised.
        int totalShipCount = toDisbandDestinationMapping.Count;
        foreach (KeyValuePair<Ship, Hangar> task in toDisbandDestinationMapping) {
            Ship disbandedShip = task.Key;
            // The source fleet is read from the ship before RemoveShip is called, while the ship
            // still belongs to that fleet.
            Fleet sourceFleet = disbandedShip.Garrison as Fleet;
            Hangar destinationHangar = task.Value;
            totalShipCount--;
            disbandedCountPerFleet[sourceFleet.GUID]--;
            // Continuing the example, A's counter goes 2, 1, 0, so only the third ship taken from
            // A passes false as RemoveShip's third argument.
            bool isLastShipOfFleet = disbandedCountPerFleet[sourceFleet.GUID] == 0;
            sourceFleet.RemoveShip(disbandedShip, true, !isLastShipOfFleet);
            bool isLastShip = totalShipCount == 0;
            // AddShip gets false only for the last ship of the whole order, and true for every
            // earlier one.
            destinationHangar.AddShip(disbandedShip, !isLastShip);
            IEventService service = Services.GetService<IEventService>();
            if (service != null) {
                // Each disbanded ship raises its own event, which names the hangar it went to and
                // the fleet it came from.
                service.Notify(new EventShipDisbanded(disbandedShip.Empire, disbandedShip, destinationHangar, sourceFleet));
            }
            // Only a fleet left with no ships is handed to OnFleetEmptied. A fleet that still has
            // ships not listed in the order stays as it is.
            if (sourceFleet.IsEmpty) {
                this.OnFleetEmptied(sourceFleet);
            }
        }
        yield break;
    }

    // Accepts the order only for a fleet that exists and is currently docking.
    private bool FinishDockingFleetPreprocessor(OrderFinishDockingFleet order)
    {
        Fleet fleet;
        if (!this.gameEntityRepositoryService.Target.TryGetValue<Fleet>(order.FleetGUID, out fleet)) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve Fleet #{2}", new object[] {
                this.empire,
                order.GetType(),
                order.FleetGUID
            });
            return false;
        }
        if (!fleet.IsDocking) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not docking right now", new object[] {
                this.empire,
                order.GetType(),
                fleet
            });
            return false;
        }
        return true;
    }

    // Completes docking by setting the fleet to the node position it already has, with false as
    // the second argument. It does not check IsDocking again.
    private System.Collections.IEnumerator FinishDockingFleetProcessor(OrderFinishDockingFleet order)
    {
        Fleet fleet;
        if (!this.gameEntityRepositoryService.Target.TryGetValue<Fleet>(order.FleetGUID, out fleet)) {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve Fleet #{2}", new object[] {
                this.empire,
                order.GetType(),
                order.FleetGUID
            });
            yield break;
        }
        fleet.SetPosition(fleet.NodePosition, false);
        yield break;
    }

    // Checks every manpower operation for the empire and computes its cost. It then stores the
    // combined costs in order.Cost for the processor and confirms that the treasury can pay each
    // resource. An operation that fails CheckValidity rejects the order without a log.
    private bool ManageManpowerPreprocessor(OrderManageManpower order)
    {
        for (int i = 0; i < order.Operations.Length; i++) {
            ManpowerOperation manpowerOperation = order.Operations[i];
            if (!manpowerOperation.CheckValidity(base.Empire as Empire)) {
                return false;
            }
            manpowerOperation.ComputeCost(base.Empire as Empire, true);
        }
        // AggregateCosts merges the per-operation costs into one ConstructionResourceStock entry
        // array, and the processor charges from this array.
        order.Cost = ManpowerOperation.AggregateCosts(order.Operations);
        DepartmentOfTheTreasury agency = base.Empire.GetAgency<DepartmentOfTheTreasury>();
        for (int j = 0; j < order.Cost.Length; j++) {
            ConstructionResourceStock constructionResourceStock = order.Cost[j];
            // A cost is a withdrawal, so the stock is negated before the check. Example: a cost of
            // 50 is tested as a transfer of -50. The check may adjust units through ref, but the
            // adjusted value is not used afterwards.
            float units = -constructionResourceStock.Stock;
            if (!agency.IsTransferOfResourcePossible(this.empire.SimulationObject, constructionResourceStock.PropertyName, ref units)) {
                Game.LogWarning("[{0}] {1} aborted: Cannot afford cost", new object[] {
                    base.Empire,
                    order.GetType()
                });
                return false;
            }
        }
        return true;
    }

    // Charges the costs that the preprocessor stored, then applies every operation's effect in
    // order.
    private System.Collections.IEnumerator ManageManpowerProcessor(OrderManageManpower order)
    {
        DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
        // A null Cost means nothing is charged, and the operations are still applied.
        if (order.Cost != null) {
            for (int i = 0; i < order.Cost.Length; i++) {
                ConstructionResourceStock constructionResourceStock = order.Cost[i];
                // A failed transfer is only logged: the loop keeps going with the remaining
                // resources, and the effects below are still applied.
                if (!departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, constructionResourceStock.PropertyName, -constructionResourceStock.Stock)) {
                    Game.LogError("Cannot afford ManageManpower order ({0} {1})", new object[] {
                        constructionResourceStock.Stock,
                        constructionResourceStock.PropertyName
                    });
                }
            }
        }
        for (int j = 0; j < order.Operations.Length; j++) {
            ManpowerOperation manpowerOperation = order.Operations[j];
            manpowerOperation.ApplyEffect(this.empire);
        }
        yield break;
    }

    // Checks that at least two fleets can be merged and settles which fleet receives the ships,
    // writing its GUID into order.DestinationFleetGUID. All fleets must exist and be modifiable
    // and must not be disband-only. Their total command points must fit the destination's maximum.
    private bool MergeFleetsPreprocessor(OrderMergeFleets order)
    {
        if (order.FleetsGUID.Length < 2) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: there is less than 2 fleets to merge.", new object[] {
                this.empire,
                order.GetType()
            });
            return false;
        }
        List<Fleet> mergedFleets = new List<Fleet>();
        Fleet destinationFleet = null;
        // Command points are summed over every listed fleet, including the destination, for the
        // capacity check at the end.
        float totalCommandPoints = 0f;
        // Level -1 means no hero has been seen yet, so any hero's level beats it. Cooldown 100 is
        // only the starting value for the tie-break.
        int bestHeroLevel = -1;
        int bestHeroCooldown = 100;
        for (int i = 0; i < order.FleetsGUID.Length; i++) {
            IGameEntity gameEntity;
            if (!this.gameEntityRepositoryService.Target.TryGetValue(order.FleetsGUID[i], out gameEntity)) {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] {
                    this.empire,
                    order.GetType(),
                    order.FleetsGUID[i]
                });
                return false;
            }
            Fleet candidateFleet = gameEntity as Fleet;
            if (candidateFleet == null) {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Fleet.", new object[] {
                    this.empire,
                    order.GetType(),
                    candidateFleet
                });
                return false;
            }
            if (!candidateFleet.CanBeModified) {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be modified (moving, in encounter, or readonly).", new object[] {
                    this.empire,
                    order.GetType(),
                    candidateFleet
                });
                return false;
            }
            if (candidateFleet.IsDisbandOnly) {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot transfer ships (can only be disbanded)", new object[] {
                    this.empire,
                    order.GetType(),
                    candidateFleet
                });
                return false;
            }
            mergedFleets.Add(candidateFleet);
            totalCommandPoints += candidateFleet.CommandPoints;
            // When no destination was given, one is chosen here. A fleet attached to a system
            // takes the role and writes its GUID into the order at once. Because the GUID is no
            // longer Zero after that, later fleets only go through the GUID comparison in the else
            // branch, so the first attached fleet stays the destination.
            if (order.DestinationFleetGUID == GameEntityGUID.Zero) {
                if (candidateFleet.IsAttachedToSystem) {
                    destinationFleet = candidateFleet;
                    order.DestinationFleetGUID = candidateFleet.GUID;
                }
                // Without an attached fleet, the first fleet is the starting choice. A later fleet
                // with a higher-level hero replaces it, and at equal level the hero with the
                // larger assignment cooldown wins. Example: A with no hero, B with a level 3 hero
                // and cooldown 2, C with a level 3 hero and cooldown 5 gives C.
                if (destinationFleet == null) {
                    destinationFleet = candidateFleet;
                    if (candidateFleet.AssignedHero != null) {
                        bestHeroCooldown = candidateFleet.AssignedHero.GetAssignmentCooldown();
                        bestHeroLevel = candidateFleet.AssignedHero.Level;
                    }
                }
                else if (candidateFleet.AssignedHero != null) {
                    if (bestHeroLevel < candidateFleet.AssignedHero.Level) {
                        destinationFleet = candidateFleet;
                        bestHeroCooldown = candidateFleet.AssignedHero.GetAssignmentCooldown();
                        bestHeroLevel = candidateFleet.AssignedHero.Level;
                    }
                    else if (bestHeroLevel == candidateFleet.AssignedHero.Level && bestHeroCooldown < candidateFleet.AssignedHero.GetAssignmentCooldown()) {
                        destinationFleet = candidateFleet;
                        bestHeroCooldown = candidateFleet.AssignedHero.GetAssignmentCooldown();
                        bestHeroLevel = candidateFleet.AssignedHero.Level;
                    }
                }
            }
            else if (candidateFleet.GUID == order.DestinationFleetGUID) {
                destinationFleet = candidateFleet;
            }
        }
        // If no attached fleet set the GUID during the loop, it is written now from the chosen
        // fleet, so the processor always receives a concrete destination.
        if (order.DestinationFleetGUID == GameEntityGUID.Zero) {
            order.DestinationFleetGUID = ((destinationFleet != null) ? destinationFleet.GUID : mergedFleets[0].GUID);
        }
        // destinationFleet can only be null here when an explicit destination GUID matched none of
        // the listed fleets.
        if (destinationFleet == null) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: the destination fleet is not among the fleets to merge.", new object[] {
                this.empire,
                order.GetType()
            });
            return false;
        }
        // Example: fleets with 4 and 3 command points give a total of 7, which fails against a
        // destination maximum of 6.
        if (totalCommandPoints > (float)destinationFleet.MaximumCommandPoints) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid MaximumCommandPoints (has {2}, needs {3})", new object[] {
                this.empire,
                order.GetType(),
                destinationFleet.MaximumCommandPoints,
                totalCommandPoints
            });
            return false;
        }
        return true;
    }

    // Moves every ship of every non-destination fleet into the destination fleet recorded by the
    // preprocessor, and closes each source fleet that ends up empty. All fleets are resolved and
    // type-checked before any ship moves.
    private System.Collections.IEnumerator MergeFleetsProcessor(OrderMergeFleets order)
    {
        List<Fleet> fleets = new List<Fleet>();
        Fleet destinationFleet = null;
        for (int i = 0; i < order.FleetsGUID.Length; i++) {
            if (!order.FleetsGUID[i].IsValid) {
                Diagnostics.LogError(Order.LogFlags, "Processor failed because the fleet GUID is not valid.");
                yield break;
            }
            IGameEntity entity;
            if (!this.gameEntityRepositoryService.Target.TryGetValue(order.FleetsGUID[i], out entity)) {
                Diagnostics.LogError(Order.LogFlags, "Processor failed because fleet entity could not be found in the repository.");
                yield break;
            }
            Fleet fleet = entity as Fleet;
            if (fleet == null) {
                Diagnostics.LogError(Order.LogFlags, "Processor failed because fleet entity is not of type Fleet.");
                yield break;
            }
            fleets.Add(fleet);
            // The destination is matched by the GUID stored in the order, which the preprocessor
            // always sets.
            if (fleet.GUID == order.DestinationFleetGUID) {
                destinationFleet = fleet;
            }
        }
        if (destinationFleet == null) {
            Diagnostics.LogError(Order.LogFlags, "Processor failed because the destination fleet cannot be found.");
            yield break;
        }
        // Source fleets are processed from the last listed to the first, and the ships in each
        // fleet from the end of Ships. Walking from the end keeps the indices not yet visited
        // valid as each ship is removed.
        for (int j = fleets.Count - 1; j >= 0; j--) {
            Fleet sourceFleet = fleets[j];
            if (sourceFleet != destinationFleet) {
                for (int k = sourceFleet.Ships.Count - 1; k >= 0; k--) {
                    Ship ship = sourceFleet.Ships[k];
                    // RemoveShip gets false as its third argument only for the last ship taken
                    // from each source fleet.
                    bool isLastShip = k == 0;
                    sourceFleet.RemoveShip(ship, true, !isLastShip);
                    // AddShip gets false whenever k is 0, which is the last ship of each source
                    // fleet. It also gets false for every ship of the fleet at index 0 when that
                    // fleet is a source.
                    bool isLastTransfer = k == 0 || j == 0;
                    destinationFleet.AddShip(ship, !isLastTransfer);
                }
                // OnLastShipTransferredToFleet runs first with the destination fleet, and only
                // then does OnFleetEmptied handle the empty source.
                if (sourceFleet.IsEmpty) {
                    sourceFleet.OnLastShipTransferredToFleet(destinationFleet);
                    this.OnFleetEmptied(sourceFleet);
                }
            }
        }
        // One refresh of the destination runs after all transfers are done.
        destinationFleet.Refresh(false);
    }

    // Accepts a rename only when the GUID is valid and resolves to a Fleet in the entity
    // repository.
    private bool RenameFleetPreprocessor(OrderRenameFleet order)
    {
        if (!order.FleetGUID.IsValid) {
            Game.LogError("The fleet GUID is not valid");
            return false;
        }
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        IGameEntity entity;
        if (!service.TryGetValue(order.FleetGUID, out entity)) {
            Game.LogError("The fleet couldn't be fetched from the entity repository.");
            return false;
        }
        Fleet fleet = entity as Fleet;
        if (fleet == null) {
            Game.LogError("The fleet game entity is not a Fleet.");
            return false;
        }
        return true;
    }

    // Looks up the fleet again and replaces its UserName with the name from the order. The name
    // itself is not checked here.
    private System.Collections.IEnumerator RenameFleetProcessor(OrderRenameFleet order)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        IGameEntity entity;
        if (!service.TryGetValue(order.FleetGUID, out entity)) {
            Game.LogWarning("The fleet couldn't be fetched from the entity repository.");
            yield break;
        }
        Fleet fleet = entity as Fleet;
        if (fleet == null) {
            Game.LogWarning("The fleet game entity is not a Fleet.");
            yield break;
        }
        fleet.UserName = order.FleetName;
        yield break;
    }

    // Accepts a rename only when the GUID is valid and resolves to a Ship.
    private bool RenameShipPreprocessor(OrderRenameShip order)
    {
        if (!order.ShipGUID.IsValid) {
            Game.LogError("The fleet GUID is not valid");
            return false;
        }
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        IGameEntity entity;
        if (!service.TryGetValue(order.ShipGUID, out entity)) {
            Game.LogError("The fleet couldn't be fetched from the entity repository.");
            return false;
        }
        Ship ship = entity as Ship;
        if (ship == null) {
            Game.LogError("The fleet game entity is not a Fleet.");
            return false;
        }
        return true;
    }

    // Looks up the ship again and sets its UserName to the name from the order.
    private System.Collections.IEnumerator RenameShipProcessor(OrderRenameShip order)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        IGameEntity entity;
        if (!service.TryGetValue(order.ShipGUID, out entity)) {
            Game.LogWarning("The fleet couldn't be fetched from the entity repository.");
            yield break;
        }
        Ship ship = entity as Ship;
        if (ship == null) {
            Game.LogWarning("The fleet game entity is not a Fleet.");
            yield break;
        }
        ship.UserName = order.ShipName;
        yield break;
    }

    // Accepts a repair only when the order lists at least one ship and every GUID resolves to a
    // Ship. CanRepairShips must also approve the whole group. Only the first failure it reports
    // goes into the log.
    private bool RepairShipsPreprocessor(OrderRepairShips order)
    {
        if (order.ShipsGUID.Length == 0) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: No ship to repair", new object[] {
                this.empire,
                order.GetType()
            });
            return false;
        }
        List<Ship> ships = new List<Ship>();
        for (int i = 0; i < order.ShipsGUID.Length; i++) {
            IGameEntity gameEntity;
            if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipsGUID[i], out gameEntity)) {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] {
                    this.empire,
                    order.GetType(),
                    order.ShipsGUID[i]
                });
                return false;
            }
            Ship ship = gameEntity as Ship;
            if (ship == null) {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Ship", new object[] {
                    this.empire,
                    order.GetType(),
                    gameEntity
                });
                return false;
            }
            ships.Add(ship);
        }
        float cost;
        List<FailureInfo> failureInfos = new List<FailureInfo>();
        // The cost computed here is not stored in the order; the processor computes it again.
        if (!DepartmentOfDefense.CanRepairShips(this.empire, ships, out cost, failureInfos)) {
            string failure = (failureInfos != null && failureInfos.Count > 0) ? failureInfos[0].ToString() : "(no failures)";
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2}", new object[] {
                this.empire,
                order.GetType(),
                failure
            });
            return false;
        }
        return true;
    }

    // Rebuilds the ship list and asks CanRepairShips again, so the cost reflects the state at
    // processing time. It then takes that amount of EmpireMoney and sets each ship's health to 1.
    private System.Collections.IEnumerator RepairShipsProcessor(OrderRepairShips order)
    {
        List<Ship> ships = new List<Ship>();
        for (int i = 0; i < order.ShipsGUID.Length; i++) {
            IGameEntity entity;
            if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipsGUID[i], out entity)) {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[] {
                    this.empire,
                    order.GetType(),
                    order.ShipsGUID[i]
                });
                yield break;
            }
            Ship ship = entity as Ship;
            if (ship == null) {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a Ship", new object[] {
                    this.empire,
                    order.GetType(),
                    entity
                });
                yield break;
            }
            ships.Add(ship);
        }
        float cost;
        List<FailureInfo> failureInfos = new List<FailureInfo>();
        if (!DepartmentOfDefense.CanRepairShips(this.empire, ships, out cost, failureInfos)) {
            string failure = (failureInfos != null && failureInfos.Count > 0) ? failureInfos[0].ToString() : "(no failures)";
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2}", new object[] {
                this.empire,
                order.GetType(),
                failure
            });
            yield break;
        }
        DepartmentOfTheTreasury agency = this.empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(agency);
        // Payment comes before any repair, so a failed transfer leaves every ship's health
        // unchanged.
        if (!agency.TryTransferResources(this.empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, -cost)) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", new object[] {
                this.empire,
                order.GetType(),
                cost,
                DepartmentOfTheTreasury.Resources.EmpireMoney
            });
            yield break;
        }
        // Every listed ship gets the same health value, whatever its damage was.
        for (int j = 0; j < ships.Count; j++) {
            Ship repairedShip = ships[j];
            repairedShip.SetHealth(1f);
        }
    }

    #endregion

}
