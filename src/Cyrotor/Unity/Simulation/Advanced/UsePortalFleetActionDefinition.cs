/*
 * Describes the fleet action over time for travelling through a portal and builds the
 * UsePortalFleetAction that carries it out. No context is searched for: the caller builds an
 * EntityActionContext_Movement from seven typed parameters. CheckInitiator rejects a fleet whose
 * game node has an encounter being planned. CheckContext requires the fleet to have enough
 * movement points for the context's movement cost. Automated fleets are allowed to use this
 * action.
 */
namespace Cyrotor.Unity.Simulation.Advanced
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Cyrotor;
    using Cyrotor.Unity.Simulation;
    using Cyrotor.Unity.Xml;

    [XmlRoot("UsePortalFleetAction")]
    [XmlType("UsePortalFleetAction")]
    public class UsePortalFleetActionDefinition : FleetActionDefinition
    {
        #region Public Properties
        public static readonly StaticString ActionDefinitionReference = "UsePortalFleetAction";

        public UsePortalFleetActionDefinition()
                :base()
        {
        }

        /// <summary>
        /// False, so a context always has to be built by the caller through
        /// BuildEntityActionContext.
        /// </summary>
        public override bool IsAbleToFindAvailableContexts
        {
            get
            {
                return false;
            }
        }

        public override bool IsContextNeeded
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

        protected override bool AllowAutomatedFleets
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region FleetActionDefintion Members
        /// <summary>
        /// The initiator type is checked before the context type; either mismatch logs a warning
        /// and yields null.
        /// </summary>
        public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
        {
            if ((initiator is Fleet) == false)
            {
                global::Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
                return null;
            }

            if ((context is EntityActionContext_Movement) == false)
            {
                global::Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_Movement");
                return null;
            }

            var action = new UsePortalFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_Movement);
            return action;
        }

        public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
        {
            // Each boxed parameter must have exactly the listed type, so an int or a double in a
            // float slot fails the test; parameters past the seventh are ignored.
            if (parameters.Length >= 7 && parameters[0] is NodePosition && parameters[1] is NodePosition && parameters[2] is float && parameters[3] is float && parameters[4] is double && parameters[5] is float && parameters[6] is double)
            {
                return new EntityActionContext_Movement((NodePosition)parameters[0], (NodePosition)parameters[1], (float)parameters[2], (float)parameters[3], (double)parameters[4], (float)parameters[5], (double)parameters[6]);
            }

            global::Game.LogWarning("The parameters did not allow to build a context for {0}.", this.GetType());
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

            GameNode node = fleet.GetGameNode();
            // Any planning index other than -1 counts as an encounter in preparation; a fleet
            // without a game node passes.
            if (node != null && node.EmpirePlanningEncounterIndex != -1)
            {
                FailureInfo.Add(FailureFlags.EncounterInPreparation, failureInfos);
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

            EntityActionContext_Movement contextMovement = context as EntityActionContext_Movement;
            if (contextMovement == null)
            {
                global::Game.LogWarning("The context is not a EntityActionContext_Movement");
                return false;
            }

            Fleet fleet = initiator as Fleet;
            global::Game.AssertNotNull(fleet);
            // Points equal to the cost are enough, so 2 points against a cost of 2 pass; a
            // shortfall returns false without adding a failure info.
            if (fleet.CurrentMovementPoints < contextMovement.MovementCost)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
