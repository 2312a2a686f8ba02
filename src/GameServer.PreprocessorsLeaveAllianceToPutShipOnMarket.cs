/*
 * Validates and completes orders of several kinds before the server processes them. Each
 * preprocessor returns false to reject an order, usually after logging a warning, and true to let
 * it go ahead. Several of them also write server-side values onto the order: GUIDs from the game
 * entity repository, trading UIDs, computed tributes, a ship model number or a hero level.
 * Processing therefore receives these values already filled in. The alliance-leave path also
 * generates split-war orders and posts them through the "server" player controller before
 * returning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable {
    /// <summary>
    /// Every listed empire must resolve and belong to the same alliance as the first one, or the
    /// order is rejected. Only a single-empire leave then reaches war splitting. The generated
    /// orders are posted only after generation succeeds, so a failed split posts nothing.
    /// </summary>
    private bool LeaveAlliancePreprocessor(OrderLeaveAlliance order) {
        // If the order has processed the players relation state, then the new state must be specified
        // in the order.
        if (order.EmpireIndices == null || order.EmpireIndices.Length <= 0) {
            LogWarning("Order preprocessor failed because no empire index have been passed through the order.");
            return false;
        }

        IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();

        // A new relation state name is required only when HandleRelationStateChanges is set. This
        // check runs before any empire index is resolved.
        if (order.HandleRelationStateChanges && StaticString.IsNullOrEmpty(order.NewRelationStateName)) {
            LogWarning("Order preprocessor failed because the new relation state has not been provided.");
            return false;
        }

        Alliance expectedPlayersAlliance = null;
        for (int playerIndex = 0; playerIndex < order.EmpireIndices.Length; ++playerIndex) {
            Empire empire = null;
            try {
                // A negative or out-of-range index throws here and is caught as a rejection, as is
                // any other exception from this access.
                empire = Game.Empires[order.EmpireIndices[playerIndex]];
            } catch {
                LogWarning("Order preprocessor failed because the empire could not be retrieved.");
                return false;
            }
                
            // On first pass, retrieving the alliance of the player. Following passes should make use
            // of this value to check if all players belongs to the same alliance.
            if (playerIndex == 0) {
                expectedPlayersAlliance = allianceRepositoryService.FindAllianceOf(empire);

                if (expectedPlayersAlliance == null) {
                    LogWarning("Order preprocessor failed because the empire is not in an alliance.");
                    return false;
                }
            }
            else {
                Alliance alliance = allianceRepositoryService.FindAllianceOf(empire);
                if (alliance == null) {
                    LogWarning("Order preprocessor failed because the empire is not in an alliance.");
                    return false;
                }
                // For example, with indices [2, 5], if empire 2 is in one alliance and empire 5 is
                // found in a different one, the second pass rejects the order.
                if (alliance != expectedPlayersAlliance) {
                    LogWarning("Order preprocessor failed because all player do not belong to the same alliance.");
                    return false;
                }
            }
        }
        
        // Once the player is leaving, we must split wars 
        if (order.EmpireIndices.Length > 1) {
            // This throws rather than returning false, and only after every empire has passed
            // validation.
            throw new NotSupportedException();
        }
        int empireIndex = order.EmpireIndices[0];
        Queue<Cyrotor.Unity.Game.Orders.Order> generatedOrders = new Queue<Cyrotor.Unity.Game.Orders.Order>();
        // The order's LeaveWars value is handed to the helper, which fills generatedOrders for the
        // single leaving empire.
        if (!WarInstanceHelper.GenerateSplitWarsOrders(empireIndex, generatedOrders, order.LeaveWars)) {
            LogWarning("Order preprocessor failed because it could not split wars properly");
            return false;
        }
        IPlayerControllerRepositoryControl playerControllerRepositoryControl = (IPlayerControllerRepositoryControl)Services.GetService<IPlayerControllerRepositoryService>();
        // Generated orders go out under the controller with id "server", not the issuing player. A
        // failed lookup is caught only by the assert.
        PlayerController serverPlayerController = playerControllerRepositoryControl.GetPlayerControllerById((StaticString)"server");
        AssertNotNull(serverPlayerController);
        while (generatedOrders.Count > 0) {
            serverPlayerController.PostOrder(generatedOrders.Dequeue());
        }
        return true;
    }

    /// <summary>
    /// The index range is enforced only by the assert, not by a false return. The only rejection
    /// path is an empire that is already marked.
    /// </summary>
    private bool MarkEmpireForEliminationPreprocessor(OrderMarkEmpireForElimination order) {
        global::Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid Empire index");
        Empire empire = this.Game.Empires[order.EmpireIndex];
        if (empire.MarkedForElimination) {
            LogWarning("[GameClient] {0} preprocessor failed: {1} is already marked for elimination.", order.GetType(), empire);
            return false;
        }
        return true;
    }

    /// <summary>
    /// The checks run in this order: empire index, node position, GUID generation, linked program
    /// lookup. The new GUID is written onto the order before the program lookup, so an order
    /// rejected at that last step already carries a GUID. The program only has to exist in the
    /// repository as a HackingProgram.
    /// </summary>
    private bool PlaceHackingViewerPreprocessor(OrderPlaceHackingViewer order) {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepositoryService);
        if (order.EmpireIndex < 0 || order.EmpireIndex >= this.Game.Empires.Length) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: empire index {2} is invalid", new object[]{
                this.GetType(),
                order.GetType(),
                order.EmpireIndex
            });
            return false;
        }
        if (!order.NodePosition.IsValid) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Node position is invalid", new object[]{
                this.GetType(),
                order.GetType(),
                order.NodePosition
            });
            return false;
        }
        order.GUID = gameEntityRepositoryService.GenerateGUID();
        if (!order.GUID.IsValid) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: failed to generate GUID", new object[]{
                this.GetType(),
                order.GetType()
            });
            return false;
        }
        HackingProgram target;
        if (!gameEntityRepositoryService.TryGetValue<HackingProgram>(order.LinkedProgramGUID, out target)) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: failed to retrieve HackingProgram#{2} from the repository", new object[]{
                this.GetType(),
                order.GetType(),
                order.LinkedProgramGUID
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// The checks run before any computation: war GUID, both empire indices in range, neither
    /// empire eliminated, war instance found, no running force truce, initiator in a group whose
    /// cooldown is ready, and unequal exhaust. Only then are tributes computed and stored on the
    /// order.
    /// </summary>
    private bool ProposeForceTrucePreprocessor(OrderProposeForceTruce order) {
        global::Game.Assert(order != null);

        // Verify that the WarInstanceGUID is valid and retrieve the WarInstance
        if (!order.WarInstanteGUID.IsValid) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid WarInstanteGUID", new object[]{
                this.GetType(),
                order.GetType()
            });
            return false;
        }
        if (order.EmpireIndexWhichInitiates < 0 || order.EmpireIndexWhichInitiates >= this.Game.Empires.Length) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid EmpireIndexWhichInitiates", new object[]{
                this.GetType(),
                order.GetType()
            });
            return false;
        }
        if (order.EmpireIndexWhichReceives < 0 || order.EmpireIndexWhichReceives >= this.Game.Empires.Length) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid EmpireIndexWhichReceives", new object[]{
                this.GetType(),
                order.GetType()
            });
            return false;
        }
        Empire initiatingEmpire = this.Game.Empires[order.EmpireIndexWhichInitiates];
        Empire receivingEmpire = this.Game.Empires[order.EmpireIndexWhichReceives];
        if (initiatingEmpire.HasBeenEliminated || receivingEmpire.HasBeenEliminated) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: One of the empires has been eliminated.", new object[]{
                this.GetType(),
                order.GetType()
            });
            return false;
        }
        IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
        WarInstance warInstance;
        if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstanteGUID, out warInstance)) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve WarInstance {2}", new object[]{
                this.GetType(),
                order.GetType(),
                order.WarInstanteGUID
            });
            return false;
        }
        // A force truce that exists and is not Finished blocks a new proposal. A null ForceTruce,
        // or one in the Finished state, lets the order continue.
        if (warInstance.ForceTruce != null && warInstance.ForceTruce.CurrentState != ForceTruce.State.Finished) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: WarInstance #{2} is already finished", new object[]{
                this.GetType(),
                order.GetType(),
                order.WarInstanteGUID
            });
            return false;
        }
        // The initiator's war group is looked up by its empire index. The cooldown checked below
        // belongs to that group.
        WarGroup warGroupWhichInitiates = warInstance.GetWarGroup(order.EmpireIndexWhichInitiates);
        if (warGroupWhichInitiates == null) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Empire#{2} does not participate to WarInstance #{3}", new object[]{
                this.GetType(),
                order.GetType(),
                order.EmpireIndexWhichInitiates,
                order.WarInstanteGUID
            });
            return false;
        }
        if (!warGroupWhichInitiates.ForceTruceCooldownReady) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: WarInstance #{2} is on force truce cooldown for {3} turns", new object[]{
                this.GetType(),
                order.GetType(),
                warInstance.GUID,
                warGroupWhichInitiates.ForceTruceCooldown
            });
            return false;
        }
        // The opposing group is whichever group the predicate finds with a role different from the
        // initiator's.
        WarGroup oppositeWarGroupFromInitiatingEmpire = warInstance.GetWarGroup(delegate(WarGroup wg) {
            return wg.GroupRole != warGroupWhichInitiates.GroupRole;
        });

        // Exhaust values within float.Epsilon of each other count as equal, which leaves no
        // winner, so the order is rejected. For example, 0.4 against 0.4 fails here.
        if (Math.Abs(warGroupWhichInitiates.WarExhaust - oppositeWarGroupFromInitiatingEmpire.WarExhaust) < float.Epsilon) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Both empires have the same exhaust value ({2})", new object[]{
                this.GetType(),
                order.GetType(),
                oppositeWarGroupFromInitiatingEmpire.WarExhaust
            });
            return false;
        }
        
        // The group with the higher WarExhaust is the winner, whether or not it initiated. For
        // example, initiator 0.7 against opponent 0.3 makes the initiator the winner, and the
        // loser is then found again as the group with a different role.
        WarGroup winningWarGroup = (warGroupWhichInitiates.WarExhaust > oppositeWarGroupFromInitiatingEmpire.WarExhaust) ? warGroupWhichInitiates : oppositeWarGroupFromInitiatingEmpire;
        
        WarGroup losingWarGroup = warInstance.GetWarGroup(delegate(WarGroup wg) {
            return wg.GroupRole != winningWarGroup.GroupRole;
        });
		
        float TotalDustPerTurn = WarInstance.ComputeForcedTruceDustTributeAmount(winningWarGroup, losingWarGroup);
        int DustPaymentDurationInTurns = WarInstance.ComputeForcedTruceDustTributeDuration(winningWarGroup, losingWarGroup, TotalDustPerTurn);
        // A non-positive duration is replaced by 1, so every tribute lasts at least one turn.
        if (DustPaymentDurationInTurns <= 0)
        {
            global::Game.LogWarning("[DiplomaticTribute] dust duration is invalid, fallbacking to 1. This should not happen, check the DustTributeDuration formula in the Registry.xml file.");
            DustPaymentDurationInTurns = 1;
        }
        // One tribute is created for each (loser, winner) pair, and each pair gets an equal share
        // of the per-turn total. For example, 2 losing and 3 winning empires with a total of 60
        // give 6 tributes of 10 each, paid in EmpireMoney from loser to winner. The array size
        // assumes the enumerated members match EmpireCount.
        order.DiplomaticTributes = new DiplomaticTribute[losingWarGroup.EmpireCount * winningWarGroup.EmpireCount];
        int counter = 0;
        foreach (WarEmpire losingEmpire in losingWarGroup)
        {
            foreach (WarEmpire winningEmpire in winningWarGroup)
            {
                float amount = TotalDustPerTurn / ((float)winningWarGroup.EmpireCount * (float)losingWarGroup.EmpireCount);
                order.DiplomaticTributes[counter++] = new DiplomaticTribute(losingEmpire.Empire, winningEmpire.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, amount, DustPaymentDurationInTurns, DiplomaticTribute.Source.ForceTruce);
            }
        }
        return true;
    }
    
    /// <summary>
    /// Three GUIDs are generated in turn: hero, ship design, then ship. A failure at a later step
    /// rejects the order but leaves the earlier GUIDs already written on it.
    /// </summary>
    private bool PutHeroOnMarketPreprocessor(OrderPutHeroOnMarket order) {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepositoryService);
        order.HeroGUID = gameEntityRepositoryService.GenerateGUID();
        if (!order.HeroGUID.IsValid) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[]{
                this.GetType(),
                order.GetType()
            });
            return false;
        }
        order.ShipDesignGUID = gameEntityRepositoryService.GenerateGUID();
        if (!order.ShipDesignGUID.IsValid) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[]{
                this.GetType(),
                order.GetType()
            });
            return false;
        }
        order.ShipGUID = gameEntityRepositoryService.GenerateGUID();
        if (!order.ShipGUID.IsValid) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[]{
                this.GetType(),
                order.GetType()
            });
            return false;
        }
        // The order takes the current value of the shared NextModel counter, which then advances.
        // For example, a value of 7 gives model 7 and leaves the counter at 8. This happens on
        // every call that gets this far.
        order.ShipModel = ShipDesign.NextModel++;
        ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
        global::Game.AssertNotNull(tradingManagementService);
        order.UID = tradingManagementService.GenerateUID();
        // A new generator is built on each call, seeded from the current turn plus the galaxy
        // seed.
        Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((this.Game.Turn + (int)this.Game.Galaxy.Seed));
        int maximumLevelDifference = (int)tradingManagementService.SimulationObject.GetPropertyValue(SimulationProperties.Marketplace.HeroMaximumLevelDifference);
        // The hero level is the academy level minus a random offset, with a floor of 1. For
        // example, academy level 5 with an offset of 3 gives 2, while level 2 with an offset of 3
        // gives max(1, -1) = 1.
        order.HeroLevel = Math.Max(1, this.Game.Academy.Level - random.Next(1, maximumLevelDifference));
        return true;
    }

    /// <summary>
    /// No path here returns false. The UID is generated first, then the quantity comes from the
    /// starting quantity in the resource's tradable definition. A missing definition is caught only
    /// by the assert.
    /// </summary>
    private bool PutResourceOnMarketPreprocessor(OrderPutResourceOnMarket order) {
        ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
        global::Game.AssertNotNull(tradingManagementService);
        order.UID = tradingManagementService.GenerateUID();
        TradableResourceDefinition tradableDefinition = TradableResourceDefinition.GetTradableDefinition(order.ResourceName);
        global::Game.AssertNotNull(tradableDefinition);
        order.Quantity = tradableDefinition.GetStartingQuantity(order.ResourceName);
        return true;
    }

    private bool PutShipOnMarketPreprocessor(OrderPutShipOnMarket order) {
        // A zero or negative count is rejected before any GUID or UID is generated.
        if (order.Count <= 0) {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: ship count {2} is invalid", new object[]{
                this.GetType(),
                order.GetType(),
                order.Count
            });
            return false;
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepositoryService);
        // The batch sizes match the count. For example, a count of 3 gives three ship GUIDs here
        // and three trading UIDs below.
        order.ShipGUIDs = gameEntityRepositoryService.GenerateGUID(order.Count);
        ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
        global::Game.AssertNotNull(tradingManagementService);
        order.UIDs = tradingManagementService.GenerateUID(order.Count);
        return true;
    }
}
