/*
 * Lets a fleet attach its mothership to the star system node given by the context, and undoes that
 * attachment when the action ends on the client. ServerInitialize records the mothership's GUID
 * and posts an OrderCreateExploitedStarSystem for it. It then posts an OrderTransferShips for
 * every other ship in the fleet. The GUID is kept as a serialized attribute and is filled from the
 * fleet in Load when none was read, so GetMothership, CanBeCancelled, ClientFinalize and the
 * static IsMothershipAttached all resolve the same ship. ClientFinalize detaches the mothership,
 * removes the exploited system and its planets, and refreshes the node's traitors.
 */
namespace Cyrotor.Unity.Simulation.Advanced
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Cyrotor;
    using Cyrotor.Unity.Event;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Game;
    using Cyrotor.Unity.Game.Orders;
    using Cyrotor.Unity.Session;
    using Cyrotor.Unity.Simulation; 
    using Cyrotor.Unity.Simulation.Advanced;
    using Cyrotor.Serialization;
    using Cyrotor.Unity.View;

    public class AttachMothershipFleetAction : FleetAction
    {
        public static readonly StaticString ActionDefinitionReference = "AttachMothershipFleetAction";

        /// <summary>
        /// GUID of the attached mothership, set by ServerInitialize, by serialization or by Load,
        /// and compared against by IsMothershipAttached across every action of the empire.
        /// </summary>
        private GameEntityGUID mothershipGUID;

        public AttachMothershipFleetAction(ulong entityActionID, AttachMothershipFleetActionDefinition definition, Fleet initiator, EntityActionContext_StarSystemNode context)
                : base(entityActionID, definition, initiator, context)
        { }

        protected AttachMothershipFleetAction()
                : base()
        { }

        #region IXmlSerializable Members
        public override bool SkipSerialization
        {
            get
            {
                return false;
            }
        }

        public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            base.SerializeAttributes(serializer, versionProvider);
            // The serializer's return value is stored back into the field, so the same call covers
            // both reading and writing the MothershipGUID attribute.
            this.mothershipGUID = serializer.SerializeAttribute<GameEntityGUID>("MothershipGUID", this.mothershipGUID);
        }

        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
            base.SerializeElements(serializer, versionProvider);
        }
        #endregion

        #region Accessors
        public EntityActionContext_StarSystemNode Context_StarSystemNode
        {
            get
            {
                // Yields null when the action's context is of any other type.
                return this.Context as EntityActionContext_StarSystemNode;
            }
        }
        #endregion

        #region CanBeCancelled routines
        public static bool IsFleetAttached(Fleet fleet)
        {
            // A destroyed fleet never counts as attached, even if its system flag is still set.
            return !fleet.IsDestroyed && fleet.IsAttachedToSystem;
        }

        /// <summary>
        /// Returns true only for a Mothership with an empire, whose GUID matches the stored GUID of
        /// any AttachMothershipFleetAction in that empire's DepartmentOfLabour; any other ship
        /// type, or a missing empire, gives false.
        /// </summary>
        public static bool IsMothershipAttached(Ship ship)
        {
            Mothership mothership = ship as Mothership;
            if (mothership == null)
            {
                return false;
            }

            Empire empire = mothership.Empire;
            if (empire == null)
            {
                return false;
            }

            DepartmentOfLabour departmentOfLabour = empire.GetAgency<DepartmentOfLabour>();
            for (int i = 0; i < departmentOfLabour.EntityActions.Count; i++)
            {
                EntityAction current = departmentOfLabour.EntityActions[i];
                AttachMothershipFleetAction attachMothershipFleetAction = current as AttachMothershipFleetAction;
                if (attachMothershipFleetAction == null)
                {
                    continue;
                }

                if (attachMothershipFleetAction.mothershipGUID == ship.GUID)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region EntityAction Members
        /// <summary>
        /// Cancellation requires the base check to pass, the mothership to resolve through
        /// GetMothership, and that mothership to report it can detach; a missing mothership blocks
        /// cancellation.
        /// </summary>
        public override bool CanBeCancelled()
        {
            if (base.CanBeCancelled() == false)
            {
                return false;
            }

            Mothership mothership = this.GetMothership();
            if (mothership == null || mothership.CanDetach() == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks the GUID up in the game entity repository. On a miss the error is logged and the
        /// out value is left null, so the caller gets null, which it also gets when the entity
        /// exists but is not a Mothership.
        /// </summary>
        public Mothership GetMothership()
        {
            global::Game.Assert(this.mothershipGUID.IsValid, "Invalid MothershipGUID");
            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            global::Game.AssertNotNull(gameEntityRepositoryService);
            IGameEntity gameEntity;
            if (gameEntityRepositoryService.TryGetValue(this.mothershipGUID, out gameEntity) == false)
            {
                global::Game.LogError("Could not find game entity #{0}", this.mothershipGUID);
            }

            return gameEntity as Mothership;
        }

        public override bool Load()
        {
            if (base.Load() == false)
            {
                return false;
            }

            // When no valid GUID was read from the saved attributes, the mothership currently in
            // the fleet is taken instead.
            if (this.mothershipGUID.IsValid == false)
            {
                this.mothershipGUID = Mothership.GetMothershipInFleet(this.Fleet).GUID;
            }

            return true;
        }

        public override bool ServerInitialize()
        {
            if (base.ServerInitialize() == false)
            {
                return false;
            }

            global::Game.AssertNotNull(this.Fleet.Empire.PlayerControllers.Server);
            Mothership mothership = Mothership.GetMothershipInFleet(this.Fleet);
            // The GUID is stored before any order is posted, so later lookups and serialization
            // point at this mothership.
            this.mothershipGUID = mothership.GUID;

            var orderCreateExploitedStarSystem = new OrderCreateExploitedStarSystem(this.Fleet.Empire.Index, mothership.GUID, this.Context_StarSystemNode.StarSystemNode.GUID);
            this.Fleet.Empire.PlayerControllers.Server.PostOrder(orderCreateExploitedStarSystem);

            // Moving ships to main fleet
            if (this.Fleet.ShipsCount > 0)
            {
                // Capacity leaves room for every ship but the mothership; for example a fleet of 4
                // ships including the mothership yields 3 GUIDs.
                List<GameEntityGUID> ships = new List<GameEntityGUID>(this.Fleet.Ships.Count - 1);
                for (int i = 0; i < this.Fleet.ShipsCount; i++)
                {
                    // The mothership is skipped by reference, so it stays in its fleet while the
                    // rest are sent to the node's position.
                    if (this.Fleet.Ships[i] == mothership)
                    {
                        continue;
                    }

                    ships.Add(this.Fleet.Ships[i].GUID);
                }

                OrderTransferShips orderTransferShips = new OrderTransferShips(this.Fleet.Empire.Index, ships, this.Context_StarSystemNode.GameNode.NodePosition, true);
                this.Fleet.Empire.PlayerControllers.Server.PostOrder(orderTransferShips);
            }

            return true;
        }

        /// <summary>
        /// Posts one OrderStartHackingProgram carrying the cancellation malus for each hacking
        /// operation of the empire that starts at the fleet's node; two such operations produce two
        /// orders, and none produce no order.
        /// </summary>
        public override void ServerCancel()
        {
            base.ServerCancel();

            IHackingService hackingService = Services.GetService<IHackingService>();
            global::Game.AssertNotNull(hackingService);

            var hackingOperations = hackingService.GetEmpireHackingOperations(this.Fleet.Empire);
            global::Game.AssertNotNull(hackingOperations);
            for (int i = 0; i < hackingOperations.Count; i++)
            {
                var operation = hackingOperations[i];
                if (operation.Start.NodePosition == this.Fleet.NodePosition)
                {
                    var order = new OrderStartHackingProgram(this.Fleet.Empire.GUID, TimedHackingProgram.OperationCancellationMalusReference, GameEntityGUID.Zero);
                    this.Fleet.Empire.PlayerControllers.Server.PostOrder(order);
                }
            }
        }

        /// <summary>
        /// Each turn the action cancels itself when the colonized system at the context position is
        /// in Colony state but has no colonized planets; every lookup on the way tolerates null and
        /// then does nothing.
        /// </summary>
        public override void ClientBeginTurn()
        {
            base.ClientBeginTurn();
            
            IGameService service = Services.GetService<IGameService>();
            if (service != null)
            {
                Game game = service.Game as Game;
                if (game != null)
                {
                    var doti = game.Empires[this.FleetEmpireIndex].GetAgency<DepartmentOfTheInterior>();
                    if (doti != null)
                    {
                        ColonizedStarSystem colonizedStarSystem = doti.GetStarSystem(this.Context_StarSystemNode.StarSystemNode.NodePosition, true);
                        if (colonizedStarSystem != null && colonizedStarSystem.PlanetsColonized.Count == 0 && colonizedStarSystem.State == StarSystemState.Colony)
                        {
                            CancelAction(false);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// The steps run in a fixed order: the mothership detaches first, then the exploited system
        /// and its planets are removed, then traitors are refreshed on the node captured while the
        /// system still existed, and the base finalization runs last.
        /// </summary>
        protected override void ClientFinalize()
        {
            Game game = Game.GetGame();
            global::Game.AssertNotNull(game);

            DepartmentOfTheInterior departmentOfTheInterior = game.Empires[this.FleetEmpireIndex].GetAgency<DepartmentOfTheInterior>();
            global::Game.AssertNotNull(departmentOfTheInterior);

            // The system at this position is expected to be the exploited system created by
            // ServerInitialize; the cast yields null for any other kind.
            ExploitedStarSystem exploitedStarSystem = departmentOfTheInterior.GetStarSystem(this.Context_StarSystemNode.StarSystemNode.NodePosition, true) as ExploitedStarSystem;
            global::Game.AssertNotNull(exploitedStarSystem);

            StarSystemNode node = exploitedStarSystem.Node;
            global::Game.AssertNotNull(node);

            Mothership mothership = this.GetMothership();
            global::Game.AssertNotNull(mothership);

            mothership.DetachFromSystem();

            departmentOfTheInterior.RemoveColonizedStarSystemAndPlanets(exploitedStarSystem);

            IColonizedStarSystemRepositoryService repository = Services.GetService<IColonizedStarSystemRepositoryService>();
            global::Game.AssertNotNull(repository);

            repository.RefreshTraitors(node);

            base.ClientFinalize();
        }
        /// <summary>
        /// Each call cleanses one thing: the first destructible improvement when
        /// cleanseImprovements is set, otherwise a transfer for the first population in
        /// count-sorted order. It returns false when something was cleansed. When the chosen side
        /// is empty it retries once with the other side, and returns true only when both sides are
        /// empty. For example, no improvements and one population gives one retry that transfers
        /// the population and returns false.
        /// </summary>
        private bool ClientCleanseLostSystem(ColonizedStarSystem colonizedStarSystem, bool cleanseImprovements, bool canTryAgain = true)
        {
            if (cleanseImprovements)
            {
                var improvements = colonizedStarSystem.GetDestructibleImprovementsOnSystem();
                
                if (improvements.Count > 0)
                {
                    global::Game.Log("[Vampirilis] Cleansing {0} from {1}", improvements[0], colonizedStarSystem);
                    colonizedStarSystem.RemoveStarSystemImprovement(improvements[0].Improvement.GUID);
                }
                else
                {
                    if(canTryAgain)
                    {
                        return ClientCleanseLostSystem(colonizedStarSystem, !cleanseImprovements, false);
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            else
            {
                var pops = Population.GetPopulationsSortedByCount(colonizedStarSystem);
                // A first entry with a count of 0 is handled like an empty list, so it triggers
                // the retry.
                if (pops.Count > 0 && pops[0].Count > 0)
                {
                    global::Game.Log("[Vampirilis] Cleansing {0} from {1}", pops[0], colonizedStarSystem);
                    var doti = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
                    if (doti != null)
                    {
                        doti.TransferPopulationOnStarSystem(colonizedStarSystem, pops[0].Affinity, -1, null, false);
                    }
                }
                else
                {
                    if (canTryAgain)
                    {
                        return ClientCleanseLostSystem(colonizedStarSystem, !cleanseImprovements, false);
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
