/*
 * Defines a go-to action restricted to automated fleets. Its context is a path to a colonized star
 * system together with that system. BuildEntityActionContext paths from the fleet's node to the
 * system given as the first parameter, and BuildEntityAction turns that context into a delivery
 * action. CheckInitiator rejects fleets that are not automated, and CheckContext only verifies the
 * context type after the base checks.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;

#endregion

[XmlRoot("AutomatedDeliveryFleetAction")]
[XmlType("AutomatedDeliveryFleetAction")]
public class AutomatedDeliveryFleetActionDefinition : GoToFleetActionDefinition
{
    #region Constants

    /// <summary>
    /// Shared name strings: this definition's reference name and the tags that mark automated
    /// fleets and ships.
    /// </summary>
    public static readonly StaticString ActionDefinitionReference = new StaticString("AutomatedDeliveryFleetAction");

    public static readonly StaticString AutomatedFleetTag = new StaticString("AutomatedFleet");
    public static readonly StaticString AutomatedShipTag = new StaticString("AutomatedShip");

    #endregion

    #region Constructors

    public AutomatedDeliveryFleetActionDefinition()
    {
    }

    #endregion

    #region Properties

    public override bool IsContextNeeded
    {
        get
        {
            return true;
        }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Opts this definition in to automated fleets wherever the base class reads this flag.
    /// </summary>
    protected override bool AllowAutomatedFleets
    {
        get
        {
            return true;
        }
    }

    #endregion

    #region Methods

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (context == null)
        {
            return null;
        }

        EntityActionContext_GalaxyPathAndSystem location_GalaxyPathAndSystem = context as EntityActionContext_GalaxyPathAndSystem;
        if (location_GalaxyPathAndSystem == null)
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_GalaxyPathAndSystem");
            return null;
        }

        if (initiator is Fleet == false) // The initiator should be a fleet
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
            return null;
        }

        EntityAction entityAction = new AutomatedDeliveryFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_GalaxyPathAndSystem);
        return entityAction;
    }

    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, object[] parameters)
    {
        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);

        // The first parameter must be the destination system; a missing or wrongly typed value
        // trips the assert.
        ColonizedStarSystem system = parameters[0] as ColonizedStarSystem;
        Game.AssertNotNull(system);

        IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
        Game.AssertNotNull(pathfindingService);

        // The path search ignores closed borders. When no path exists, the method returns null.
        GalaxyPath path = pathfindingService.FindPath(fleet, fleet.NodePosition, system.NodePosition, new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder, 0L));
        if (path != null)
        {
            return new EntityActionContext_GalaxyPathAndSystem(system, path);
        }

        return null;
    }

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (base.CheckInitiator(initiator, failureInfos, flag) == false)
        {
            return false;
        }

        Fleet fleet = (Fleet)initiator;
        // A fleet that is not automated is rejected without adding failure info.
        if (fleet.IsAutomated == false)
        {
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

        EntityActionContext_GalaxyPathAndSystem targetContext = context as EntityActionContext_GalaxyPathAndSystem;
        if (targetContext == null)
        {
            // A wrong context type throws here, whereas BuildEntityAction only logs a warning and
            // returns null.
            throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_GalaxyPathAndSystem (type = {0})", context.GetType());
        }

        return true;
    }

    #endregion
}
