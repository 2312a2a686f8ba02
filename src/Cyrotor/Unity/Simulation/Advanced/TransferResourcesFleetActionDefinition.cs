/*
 * Describes a fleet action over time that leeches resources from a colonized star system owned by
 * another empire, and builds the TransferResourcesFleetAction that runs it. GetAvailableContext
 * finds the target on its own: it takes the star system the fleet orbits and offers each colonized
 * system at that node to CheckContext. The first system that passes becomes the context.
 * CheckInitiator requires the fleet to be able to collect resources. CheckContext checks the
 * system's state, the diplomacy between the two empires, a turn delay, any rival leecher, and
 * whether any resource the fleet can collect is left.
 */
namespace Cyrotor.Unity.Simulation.Advanced
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using Cyrotor;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Game;
    using Cyrotor.Unity.Localization;
    using Cyrotor.Unity.Session;
    using Cyrotor.Unity.Simulation;
    using Cyrotor.Unity.Xml;

    /// <summary>
    /// Definitions of this type are read from XML under the element name
    /// TransferResourcesFleetAction, not the class name.
    /// </summary>
    [XmlRoot("TransferResourcesFleetAction")]
    [XmlType("TransferResourcesFleetAction")]
    public class TransferResourcesFleetActionDefinition : FleetActionDefinition
    {
        public TransferResourcesFleetActionDefinition()
            : base()
        {
        }

        /// <summary>
        /// This string and the three after it are read from XML elements of the same names and are
        /// null when their element is absent.
        /// </summary>
        [DefaultValue(null)]
        [XmlElement(Type = typeof(string), ElementName = "StartEventName")]
        public string StartEventName { get; private set; }

        [DefaultValue(null)]
        [XmlElement(Type = typeof(string), ElementName = "StockEmptyEventName")]
        public string StockEmptyEventName { get; private set; }

        [DefaultValue(null)]
        [XmlElement(Type = typeof(string), ElementName = "FleetPopulationEventName")]
        public string FleetPopulationEventName { get; private set; }

        [DefaultValue(null)]
        [XmlElement(Type = typeof(string), ElementName = "SystemPopulationEventName")]
        public string SystemPopulationEventName { get; private set; }

        public override bool IsContextNeeded
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Because contexts can be found, GetAvailableContext below is the path used to pick a
        /// target system.
        /// </summary>
        public override bool IsAbleToFindAvailableContexts
        {
            get
            {
                return true;
            }
        }

        public override bool ActionOverTime
        {
            get
            {
                return true;
            }
        }

        public override bool ConsiderForIdleFleets
        {
            get
            {
                return true;
            }
        }

        #region FleetActionDefinition Members

        /// <summary>
        /// The context type is checked before the initiator; either mismatch logs a warning and
        /// yields null instead of throwing.
        /// </summary>
        public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
        {
            EntityActionContext_ColonizedStarSystem actionContext = context as EntityActionContext_ColonizedStarSystem;
            if (actionContext == null)
            {
                global::Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_ColonizedStarSystem");
                return null;
            }

            if ((initiator is Fleet) == false)
            {
                global::Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
                return null;
            }

            return new TransferResourcesFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_ColonizedStarSystem);
        }

        /// <summary>
        /// Accepts as first parameter either a ColonizedStarSystem or a ulong GUID of one, and
        /// ignores any further parameters. Empty parameters, an unknown GUID or another type all
        /// fall through to the warning and return null.
        /// </summary>
        public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
        {
            if (parameters.Length > 0)
            {
                if (parameters[0] is ColonizedStarSystem)
                {
                    return new EntityActionContext_ColonizedStarSystem(parameters[0] as ColonizedStarSystem);
                }
                if (parameters[0] is ulong)
                {
                    // The boxed value has to be unboxed to ulong first; casting the object
                    // straight to GameEntityGUID would throw an InvalidCastException.
                    GameEntityGUID gameEntityGUID = (GameEntityGUID)(ulong)parameters[0];
                    IGameEntity gameEntity;
                    IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                    if (service.TryGetValue(gameEntityGUID, out gameEntity))
                    {
                        return new EntityActionContext_ColonizedStarSystem(gameEntity as ColonizedStarSystem);
                    }
                }
            }

            global::Game.LogWarning("The given parameters did not allow the function to build the requested context.");
            return null;
        }

        /// <summary>
        /// Unlike BuildEntityAction, a non-Fleet initiator here throws rather than returning null.
        /// </summary>
        public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
        {
            Fleet fleet = initiator as Fleet;
            if (fleet == null)
            {
                throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", initiator.GetType());
            }

            // Validate the node.
            StarSystemNode node = fleet.Position.GetOrbit() as StarSystemNode;
            // Fails when the fleet is not orbiting a star system node, when the node has no
            // planets, or when its planets are not visible to the fleet's empire, looked up by
            // empire index.
            if (node == null || node.Planets.Count == 0 || node.PlanetsVisibility[fleet.Empire.Index] == false)
            {
                FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
                return null;
            }

            // Search for the raidable system in the list.
            IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
            global::Game.AssertNotNull(service);

            foreach (ColonizedStarSystem colonizedStarSystem in service.GetValues(node.NodePosition))
            {
                var context = new EntityActionContext_ColonizedStarSystem(colonizedStarSystem);
                if (this.CheckContext(initiator, context, failureInfos))
                {
                    // Rejected candidates before this one added their own failure infos, which are
                    // dropped once a valid target is found.
                    FailureInfo.Clear(failureInfos);
                    return context;
                }
            }

            // When every candidate fails, this flag is added after the failures each candidate
            // reported.
            FailureInfo.Add(FailureFlags.NoSuitableSystemFound, failureInfos);
            return null;
        }
        #endregion

        #region Checker Members
        protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
        {
            if (base.CheckInitiator(initiator, failureInfos, flag) == false)
            {
                return false;
            }

            Fleet fleet = initiator as Fleet;
            global::Game.AssertNotNull(fleet);

            // check the logistics modules aren't full
            if (fleet.CanCollectResources() == false)
            {
                FailureInfo.Add(FailureFlags.FleetLogisticsModulesFull, failureInfos);
                return false;
            }

            return true;
        }

        protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
        {
            if (base.CheckContext(initiator, context, failureInfos) == false)
            {
                return false;
            }

            EntityActionContext_ColonizedStarSystem actionContext = context as EntityActionContext_ColonizedStarSystem;
            if (actionContext == null)
            {
                throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_ColonizedStarSystem (type = {0})", context.GetType());
            }

            ColonizedStarSystem colonizedStarSystem = actionContext.ColonizedStarSystem;

            // cannot leech if the system is neither a colony or a capital
            if (colonizedStarSystem.State == StarSystemState.Outpost || colonizedStarSystem.State == StarSystemState.Lost)
            {
                FailureInfo.Add(FailureFlags.StarSystemStateIsntColony, failureInfos);
                return false;
            }

            Fleet fleet = initiator as Fleet;
            if (fleet == null)
            {
                throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", initiator.GetType());
            }

            // check diplomacy
            global::Empire colonizedEmpire = actionContext.ColonizedStarSystem.Empire;
            // The fleet's own empire and its displayed empire must both differ from the owner, and
            // the diplomatic RaidSystem ability is checked from the displayed empire.
            if (fleet.Empire == colonizedEmpire)
            {
                FailureInfo.Add(FailureFlags.CannotRaidSystem, failureInfos);
                return false;
            }
            global::Empire displayedEmpire = fleet.DisplayedEmpire;
            if (displayedEmpire == colonizedEmpire || DepartmentOfForeignAffairs.HasDiplomaticAbility(displayedEmpire, colonizedEmpire, DiplomaticAbilityDefinition.Names.RaidSystem) == false)
            {
                FailureInfo.Add(FailureFlags.CannotRaidSystem, failureInfos);
                return false;
            }

            // check there isn't a turn count on this
            var departmentOfForeignAffairs = displayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
            if (departmentOfForeignAffairs != null)
            {
                var diplomaticSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(colonizedEmpire.Index);

                if (diplomaticSimulationObject != null)
                {
                    var recentContactsTurnCount = diplomaticSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeLeechingIsAllowed);
                    // Any positive delay blocks leeching and is passed to the failure info; for
                    // example a value of 3 fails with 3. Without the agency or the diplomatic
                    // object, this step is skipped.
                    if (recentContactsTurnCount > 0)
                    {
                        FailureInfo.Add(FailureFlags.CannotRaidSystemBecauseContextualDiplomacy, recentContactsTurnCount, failureInfos);
                        return false;
                    }
                }
            }


            // if another empire is already raiding this system, then the fleet player cannot raid it
            if (colonizedStarSystem.IsBeingLeeched)
            {
                // A system already leeched by the displayed empire itself still passes; only a
                // different leeching empire fails, and its localized name is reported.
                if (colonizedStarSystem.LeechingEmpireIndex != displayedEmpire.Index)
                {
                    var gameService = Services.GetService<IGameService>();
                    global::Game.AssertNotNull(gameService);
                    Game game = gameService.Game as Game;
                    global::Game.AssertNotNull(game);
                    global::Empire leechingEmpire = (global::Empire)game.Empires[colonizedStarSystem.LeechingEmpireIndex];
                    FailureInfo.Add(FailureFlags.SystemIsAlreadyBeingLeeched, leechingEmpire.LocalizedName, failureInfos);
                    return false;
                }
            }

            // Passes on the first collectible resource with a leechable amount above zero; a fleet
            // with no collectible resources falls through to SystemResourcesEmpty.
            foreach (StaticString resourceName in fleet.GetCollectibleResources())
            {
                if (TransferResourcesFleetAction.GetLeechableResourceAmount(colonizedStarSystem, resourceName) > 0)
                {
                    return true;
                }
            }

            FailureInfo.Add(FailureFlags.SystemResourcesEmpty, failureInfos);
            return false;
        }
        #endregion
    }
}
