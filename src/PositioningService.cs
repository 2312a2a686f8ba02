using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;
using UnityEngine;

#pragma warning disable 612, 618

/// <summary>
/// Positioning service.
/// </summary>
public class PositioningService : GameAncillary, IPositioningService
{
    #region Fields

    /// <summary>
    /// Current galaxy.
    /// </summary>
    private Galaxy galaxy;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="PositioningService"/> class.
    /// </summary>
    public PositioningService()
    {
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Registers this service with a <see cref="IServiceContainer"/>
    /// </summary>
    /// <param name="serviceContainer"></param>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        global::Game.AssertNotNull(serviceContainer);
        serviceContainer.AddService<IPositioningService>(this);
    }

    /// <summary>
    /// Unregisters this service from a <see cref="IServiceContainer"/>
    /// </summary>
    /// <param name="serviceContainer"></param>
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        serviceContainer.RemoveService<IPositioningService>();
        base.UnbindServices(serviceContainer);
    }

    /// <summary>
    /// Invoked when a galaxy has been loaded.
    /// </summary>
    /// <param name="galaxy"></param>
    public override IEnumerator OnGalaxyLoaded(Galaxy galaxy)
    {
        yield return base.OnGalaxyLoaded(galaxy);
        this.galaxy = galaxy;
    }

    /// <summary>
    /// <see cref="IPositioningService"/>
    /// </summary>
    public GameNode GetGameNode(NodePosition position)
    {
        // Until a galaxy is loaded, lookups return null, Zero or false instead of throwing.
        if (this.galaxy == null)
        {
            return null;
        }

        return this.galaxy.GetGameNode(position);
    }

    /// <summary>
    /// <see cref="IPositioningService"/>
    /// </summary>
    public GalaxyPosition Get3DPosition(NodePosition position)
    {
        if (this.galaxy == null)
        {
            return GalaxyPosition.Zero;
        }

        GameNode gameNode = this.galaxy.GetGameNode(position);
        if (gameNode == null)
        {
            // A missing node is treated as an error here, unlike GetGameNode, which returns null.
            throw new Cyrotor.Diagnostics.Exception("Can't retrieve galaxy node at position {0}.", position);
        }

        return gameNode.GalaxyPosition;
    }

    /// <summary>
    /// <see cref="IPositioningService"/>
    /// </summary>
    public bool IsPositionValid(NodePosition position)
    {
        if (this.galaxy == null)
        {
            return false;
        }

        return this.galaxy.IsPositionValid(position);
    }

    /// <summary>
    /// <see cref="IPositioningService"/>
    /// </summary>
    public GalaxyPosition GetMovementStartPosition(NodePosition start, NodePosition goal)
    {
        if (this.galaxy == null)
        {
            return GalaxyPosition.Zero;
        }

        GameNode node1 = this.galaxy.GetGameNode(start);
        GameNode node2 = this.galaxy.GetGameNode(goal);

        // Both nodes must exist, because they are dereferenced without a check.
        GalaxyPosition position1 = node1.GalaxyPosition;
        GalaxyPosition position2 = node2.GalaxyPosition;

        GalaxyPosition direction = (position2 - position1).Normalized;
        // The start point lies on the start node's orbit circle, facing the goal. For example,
        // with an orbit radius of 2 and the goal straight along +x, the start is 2 units along +x
        // from the node's center.
        return position1 + (node1.OrbitRadius * direction);
    }

    /// <summary>
    /// Called when the <see cref="GameAncillary"/> is being released.
    /// </summary>
    protected override void Releasing()
    {
        this.galaxy = null;
        base.Releasing();
    }

    #endregion Methods
}
