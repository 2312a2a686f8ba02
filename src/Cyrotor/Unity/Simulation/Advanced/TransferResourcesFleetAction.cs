/*
 * Client side of the leech action. ClientStart writes the fleet's empire as the system's leeching
 * empire and posts start events to both empires. Each ClientEndTurn moves, per ship and per
 * collectible resource, up to what the ship collects from the system's treasury to the ship, tells
 * every active pirate mark and records the resource. ClientFinalize clears the mark only if it
 * still names this action's empire. Each of these steps sets LeechDirty; UpdateLeechValues later
 * drops resources whose stock has run out.
 */
namespace Cyrotor.Unity.Simulation.Advanced
{
    using System.Collections.Generic;
    using Cyrotor;
    using Cyrotor.Unity.Event;
    using Cyrotor.Unity.Framework;

    /// <summary>
    /// A fleet with logistics modules leeches resources from a colonized system it orbits: while the
    /// action lasts the system is marked as leeched by the fleet's empire, and at each end of turn
    /// every ship takes what it collects per turn, within what the system has in stock.
    /// </summary>
    public class TransferResourcesFleetAction : FleetAction
    {
        public TransferResourcesFleetAction(ulong entityActionID, TransferResourcesFleetActionDefinition definition, Fleet fleet, EntityActionContext_ColonizedStarSystem context) : base(entityActionID, definition, fleet, context)
        {
        }

        public TransferResourcesFleetAction()
        {
        }

        public EntityActionContext_ColonizedStarSystem Context_ColonizedStarSystem
        {
            get
            {
                // The as cast gives null when the context is another kind; ClientFinalize checks
                // for that case.
                return this.Context as EntityActionContext_ColonizedStarSystem;
            }
        }

        /// <summary>
        /// What a fleet could take of the resource: the system's stock of it.
        /// </summary>
        public static float GetLeechableResourceAmount(ColonizedStarSystem colonizedStarSystem, StaticString resourceName)
        {
            if (colonizedStarSystem == null || colonizedStarSystem.Empire == null)
            {
                return 0f;
            }
            DepartmentOfTheTreasury agency = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>();
            float value;
            // A missing treasury or a failed lookup counts as nothing to take, and a negative
            // stock is clamped to 0.
            if (agency == null || !agency.TryGetResourceStockValue(colonizedStarSystem.SimulationObject, resourceName, out value, true))
            {
                return 0f;
            }
            return (value > 0f) ? value : 0f;
        }

        /// <summary>
        /// Rebuilds the list of resources the system still has to give.
        /// </summary>
        public static void UpdateLeechValues(ColonizedStarSystem colonizedStarSystem)
        {
            if (colonizedStarSystem == null || colonizedStarSystem.LeechedResources == null)
            {
                return;
            }
            // The list is copied before it is cleared so the copy can be walked while the live
            // list is refilled; order and duplicates are kept.
            List<StaticString> resources = new List<StaticString>(colonizedStarSystem.LeechedResources);
            colonizedStarSystem.LeechedResources.Clear();
            for (int i = 0; i < resources.Count; i++)
            {
                if (TransferResourcesFleetAction.GetLeechableResourceAmount(colonizedStarSystem, resources[i]) > 0f)
                {
                    colonizedStarSystem.LeechedResources.Add(resources[i]);
                }
            }
        }

        public override void ClientEndTurn()
        {
            base.ClientEndTurn();
            ColonizedStarSystem colonizedStarSystem = this.Context_ColonizedStarSystem.ColonizedStarSystem;
            // A destroyed fleet, or a system with no owner, skips the whole turn, and LeechDirty
            // is not set.
            if (colonizedStarSystem == null || colonizedStarSystem.Empire == null || this.Fleet.IsDestroyed)
            {
                return;
            }
            DepartmentOfTheTreasury systemTreasury = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>();
            DepartmentOfTheTreasury fleetTreasury = this.Fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
            foreach (Ship ship in this.Fleet.ShipsIncludingHero)
            {
                foreach (StaticString resourceName in ship.GetCollectibleResources())
                {
                    // The stock is read again for each resource of each ship, so later ships see
                    // what earlier ones left: two ships collecting 5 from a stock of 8 take 5 and
                    // then 3.
                    float amount = System.Math.Min(ship.GetResourceCollectedPerTurn(resourceName), TransferResourcesFleetAction.GetLeechableResourceAmount(colonizedStarSystem, resourceName));
                    // The system is debited first with a negative amount, and the fleet is
                    // credited only when that debit succeeds.
                    if (amount <= 0f || !systemTreasury.TryTransferResources(colonizedStarSystem.SimulationObject, resourceName, -amount))
                    {
                        continue;
                    }
                    fleetTreasury.TryTransferResources(ship.SimulationObject, resourceName, amount);
                    foreach (AttackSystemPirateDiplomaticAction pirateMark in AttackSystemPirateDiplomaticAction.GetActiveMarks())
                    {
                        // Every active pirate mark is told of each amount moved, per ship and per
                        // resource.
                        pirateMark.ClientCountLeech(this.Fleet, resourceName, amount);
                    }
                    // The Contains check keeps each resource in the list once.
                    if (!colonizedStarSystem.LeechedResources.Contains(resourceName))
                    {
                        colonizedStarSystem.LeechedResources.Add(resourceName);
                    }
                }
            }
            colonizedStarSystem.LeechDirty = true;
        }

        protected override void ClientStart()
        {
            base.ClientStart();
            ColonizedStarSystem colonizedStarSystem = this.Context_ColonizedStarSystem.ColonizedStarSystem;
            if (colonizedStarSystem != null)
            {
                // A later leeching fleet overwrites this index, so the system records one leeching
                // empire at a time.
                colonizedStarSystem.LeechingEmpireIndex = this.Fleet.Empire.Index;
                colonizedStarSystem.LeechDirty = true;
                TransferResourcesFleetActionDefinition definition = this.Definition as TransferResourcesFleetActionDefinition;
                IEventService eventService = Services.GetService<IEventService>();
                if (eventService != null && definition != null)
                {
                    eventService.Notify(new EventResourcesTransferStartedOnSystem(colonizedStarSystem.Empire, this.Fleet.Empire, colonizedStarSystem, definition.StartEventName, definition.SystemPopulationEventName));
                    eventService.Notify(new EventResourcesTransferStartedOnFleet(this.Fleet.Empire, this.Fleet, definition.FleetPopulationEventName));
                }
            }
        }

        protected override void ClientFinalize()
        {
            ColonizedStarSystem colonizedStarSystem = (this.Context_ColonizedStarSystem != null) ? this.Context_ColonizedStarSystem.ColonizedStarSystem : null;
            // The mark is cleared only while it still names this empire, so a mark set by another
            // empire's leech is left in place.
            if (colonizedStarSystem != null && colonizedStarSystem.LeechingEmpireIndex == this.FleetEmpireIndex)
            {
                colonizedStarSystem.LeechingEmpireIndex = -1;
                colonizedStarSystem.LeechDirty = true;
            }
            base.ClientFinalize();
        }
    }
}
