/*
 * Defines a fleet action that searches a curiosity. Unlike context-only actions, it finds its own
 * context: GetAvailableContext goes through the curiosities of the star system the fleet orbits.
 * It returns the first one that passes CheckContext; otherwise it merges the failure reasons it
 * collected. CheckContext requires that the fleet's empire can search the curiosity and that the
 * movement cost check passes. Per-curiosity failures go into a static scratch list that is guarded
 * by a lock while the search runs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

    [XmlRoot("ExpeditionFleetAction")]
    [XmlType("ExpeditionFleetAction")]
    public class ExpeditionFleetActionDefinition : FleetActionWithFeedbackDefinition
    {
        public static readonly StaticString ActionDefinitionReference = "ExpeditionFleetAction";

        /// <summary>
        /// Scratch list shared by every instance. It is only used inside the lock in
        /// GetAvailableContext and is cleared before each curiosity is checked.
        /// </summary>
        private static readonly List<FailureInfo> failureInfosCache = new List<FailureInfo>();

        public ExpeditionFleetActionDefinition()
        {
        }

        /// <summary>
        /// Read from the MovementCostFormula element; CheckContext asks it whether the fleet can
        /// act.
        /// </summary>
        [XmlElement("MovementCostFormula")]
        public FleetActionMovementCost MovementCost { get; private set; }

        public override bool IsContextNeeded
        {
            get { return true; }
        }

        /// <summary>
        /// True makes the base CanBeExecuted call GetAvailableContext whenever no context is
        /// passed.
        /// </summary>
        public override bool IsAbleToFindAvailableContexts
        {
            get { return true; }
        }

        public override bool ConsiderForIdleFleets
        {
            get { return true; }
        }

        /// <summary>
        /// The GUID path uses a typed repository lookup, so a GUID naming a non-curiosity entity
        /// falls through to the warning and null.
        /// </summary>
        public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
        {
            if (parameters.Length > 0)
            {
                // Si le premier paramètre est une curiosité
                if (parameters[0] is Curiosity)
                {
                    // On le retourne
                    return new EntityActionContext_Curiosity(parameters[0] as Curiosity);
                }
                // Si le premier paramètre est un GUID
                else if (parameters[0] is ulong)
                {
                    // on récupère le GUID de l'objet
                    GameEntityGUID guid = (GameEntityGUID)(ulong)parameters[0];
                    // On accède au dictionnaire des entitiés
                    IGameEntityRepositoryService gameEntityRepositoryServce = Services.GetService<IGameEntityRepositoryService>();
                    Curiosity curiosity;
                    if (gameEntityRepositoryServce.TryGetValue<Curiosity>(guid, out curiosity))
                    {
                        return new EntityActionContext_Curiosity(curiosity);
                    }
                }
            }
            Game.LogWarning("The given parameters did not allow the function to build the requested context.");
            return null;
        }

        /// <summary>
        /// The context type is checked before the initiator; a failure of either yields null.
        /// </summary>
        public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
        {
            if (!(context is EntityActionContext_Curiosity))
            {
                Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_StarSystemNode");
                return null;
            }

            if (!(initiator is Fleet))
            {
                Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
                return null;
            }

            EntityAction action = new ExpeditionFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_Curiosity);
            return action;
        }

        /// <summary>
        /// A non-fleet initiator throws instead of returning null. The fleet must sit at a star
        /// system node whose planets exist and are visible to its empire; otherwise FleetNotInOrbit
        /// is recorded.
        /// </summary>
        public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
        {
            Fleet fleet = initiator as Fleet;
            if (fleet == null)
            {
                throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", initiator.GetType());
            }

            StarSystemNode starSystemNode = fleet.GetGameNode() as StarSystemNode;
            if ((starSystemNode == null) || (starSystemNode.Planets.Count == 0) || (starSystemNode.PlanetsVisibility[fleet.Empire.Index] == false))
            {
                FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
                return null;
            }

            lock (ExpeditionFleetActionDefinition.failureInfosCache)
            {
                foreach (Curiosity curiosity in starSystemNode.PlanetsCuriosities)
                {
                    EntityActionContext entityActionContext = this.BuildEntityActionContext(fleet, new object[]
                    {
                        curiosity
                    });
                    ExpeditionFleetActionDefinition.failureInfosCache.Clear();
                    // A passing curiosity returns at once and wipes the failures gathered from
                    // earlier curiosities.
                    if (this.CheckContext(fleet, entityActionContext, ExpeditionFleetActionDefinition.failureInfosCache))
                    {
                        FailureInfo.Clear(failureInfos);
                        return entityActionContext;
                    }

                    // Failures carrying the discard flag give way to other failures. If curiosity
                    // A fails with a discard-flag failure, it is merged into the empty list. If B
                    // then fails without one, the list is cleared and B's failures replace A's. A
                    // later discard-flag failure from C is skipped, because non-discard failures
                    // are already collected.
                    bool hasCachedDiscardFailure = FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, ExpeditionFleetActionDefinition.failureInfosCache);
                    bool hasCollectedDiscardFailure = FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, failureInfos);
                    if (hasCachedDiscardFailure && hasCollectedDiscardFailure == false && FailureInfo.Count(failureInfos) > 0)
                        continue;

                    if (hasCachedDiscardFailure == false && hasCollectedDiscardFailure)
                        FailureInfo.Clear(failureInfos);

                    FailureInfo.Merge(ExpeditionFleetActionDefinition.failureInfosCache, failureInfos);
                }
            }

            // Recorded after every curiosity has failed or none exist; the collected list is then
            // put in descending order.
            FailureInfo.Add(0, FailureFlags.NoSearchableCuriosity, failureInfos);
            FailureInfo.SortDescending(failureInfos);
            return null;
        }

        /// <summary>
        /// Adds no check of its own beyond the base filter checks.
        /// </summary>
        protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
        {
            if (!base.CheckInitiator(initiator, failureInfos, flag))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The base check runs first, so a missing context is reported before the casts are
        /// asserted. The curiosity check comes before the movement cost check, so when the
        /// curiosity fails, no movement cost failure is added.
        /// </summary>
        protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos)
        {
            if (base.CheckContext(initiator, context, failureInfos) == false)
                return false;

            EntityActionContext_Curiosity entityActionContext = (context as EntityActionContext_Curiosity);
            Game.AssertNotNull(entityActionContext);
            Fleet fleet = (initiator as Fleet);
            Game.AssertNotNull(fleet);
            if (entityActionContext.Curiosity.CanBeSearched(fleet.Empire, fleet, failureInfos) == false)
            {
                return false;
            }

            if (this.MovementCost.CheckInitiator(fleet, this, failureInfos) == false)
            {
                return false;
            }

            return true;
        }
    }
