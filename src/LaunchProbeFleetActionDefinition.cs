#region Usings
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
#endregion

/// <summary>
/// Definition of the probe launch: a fleet in orbit sends a probe along a direction held in an
/// EntityActionContext_Vector. The action resolves at once (ActionOverTime is false) and is offered
/// to idle fleets.
/// </summary>
[XmlRoot("LaunchProbeFleetAction")]
[XmlType("LaunchProbeFleetAction")]
public class LaunchProbeFleetActionDefinition : FleetActionDefinition
{
    #region Constructors
    public LaunchProbeFleetActionDefinition()
        : base()
    { }
    #endregion

    #region Xml Serialization
    /// <summary>
    /// Read from the MovementCostFormula element. CheckInitiator calls it without a null check, so
    /// each data entry for this action is expected to provide it.
    /// </summary>
    [XmlElement("MovementCostFormula")]
    public FleetActionMovementCost MovementCost { get; private set; }
    #endregion

    #region Overrides to EntityActionDefinition
    /// <summary>
    /// Gets a value indicating if a context is needed to execute the action or if it can be executed simply from the initiator.
    /// </summary>
    public override bool IsContextNeeded
    {
        get { return true; }
    }

    /// <summary>
    /// Gets a value indicating that the action can find available context. If that's the case, 
    /// the function <see cref="GetAvailableContext"/> can be called to obtain context objects.
    /// </summary>
    public override bool IsAbleToFindAvailableContexts
    {
        get { return false; }
    }

    public override bool ActionOverTime
    {
        get { return false; }
    }

    public override bool ConsiderForIdleFleets
    {
        get { return true; }
    }

    /// <summary>
    /// Ask an available context to the action based on an initiator.
    /// </summary>
    /// <param name="initiator">Provides the initiator to consider for the context.</param>
    /// <param name="failureInfos">FailureInfo list.</param>
    /// <returns>Returns the context found for the initiator.</returns>
    public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
    {
        // A non-Fleet initiator throws here, while BuildEntityAction logs a warning and returns
        // null.
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
            throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", initiator.GetType());

        // Default direction from the two-float form: x = 0 and z = 1 give the vector (0, 0, 1).
        return BuildEntityActionContext(fleet, 0f, 1f);
    }

    /// <summary>
    /// Builds an EntityAction from an id, initiator and a context.
    /// </summary>
    /// <param name="entityActionID">Id of the action.</param>
    /// <param name="initiator">Initiator of the action, should be an IGameEntity.</param>
    /// <param name="context">Context of the action.</param>
    /// <returns></returns>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        EntityActionContext_Vector new_context = context as EntityActionContext_Vector;
        if (new_context == null)
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_Vector");
            return null;
        }

        if ((initiator is Fleet) == false)
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
            return null;
        }

        EntityAction entityAction = new LaunchProbeFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_Vector);

        return entityAction;
    }

    /// <summary>
    /// Builds a Context specific to the definition : parameters are any objects needed to build the context.
    /// </summary>
    /// <param name="initiator">Initiator</param>
    /// <param name="parameters">Parameters of the context (a vector in this case)</param>
    /// <returns>an EntityActionContext_Vector</returns>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        // Two accepted forms. One boxed Vector3 is used as is, including y. Two values are read as
        // x and z, with y fixed at 0. Any other count logs a warning and returns null.
        if (parameters.Length == 1 && parameters[0] is Vector3)
        {
            return new EntityActionContext_Vector((Vector3)parameters[0]);
        }

        if (parameters.Length == 2)
        {
            // Unboxing requires boxed floats; a boxed int or double here throws
            // InvalidCastException.
            float x = (float)parameters[0];
            float z = (float)parameters[1];
            Vector3 dir = new Vector3(x, 0, z);

            return new EntityActionContext_Vector(dir);
        }

        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
        return null;
    }

    /// <summary>
    /// Checks that an initiator can perform an action and returns the warning/error messages that will be displayed to the player.
    /// </summary>
    /// <param name="initiator">Object that will perform the action (ex: Fleet).</param>
    /// <param name="failureInfos">Returns the error messages that will be displayed in the help bubble popup</param>
    /// <param name="flag">Optional flag to be returned if DiscardFlag is in the FailureInfos. This flag will be forwarded to CheckContext.</param>
    /// <returns>True if the initiator can be performed or not.</returns>
    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (base.CheckInitiator(initiator, failureInfos, flag) == false)
        {
            return false;
        }

        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);

        // Orbit is checked before the movement cost, so a fleet out of orbit reports only
        // FleetNotInOrbit.
        if (fleet.Position.IsInOrbit == false)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return false;
        }

        if (MovementCost.CheckInitiator(fleet, this, failureInfos) == false)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks that an action can be performed based on the given context and returns the warning/error messages that will be displayed to the player.
    /// </summary>
    /// <param name="initiator">Object that will perform the action (ex: Fleet).</param>
    /// <param name="context">Object containing the context of the command (ex: Fleet to merge, Planet to settle, ...)</param>
    /// <param name="failureInfos">Returns the list of FailureInfo that will be displayed in the help bubble popup</param>
    /// <returns>True if the action can be performed or not.</returns>
    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (base.CheckContext(initiator, context, failureInfos) == false)
        {
            return false;
        }

        EntityActionContext_Vector new_context = context as EntityActionContext_Vector;
        if (new_context == null)
        {
            // A context of the wrong type throws instead of failing the check.
            throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_Vector (type = {0})", context.GetType());
        }

        // Rejects a zero direction. For example, (0, 0, 1) has squared length 1 and passes, while
        // (0, 0, 0) fails with DirectionIsInvalid.
        if (Mathf.Abs(new_context.Vector.sqrMagnitude) <= float.Epsilon)
        {
            FailureInfo.Add(FailureFlags.DirectionIsInvalid, failureInfos);

            return false;
        }

        return true;
    }
    #endregion
}
