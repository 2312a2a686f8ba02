/*
 * Turns node positions into galaxy positions and game nodes, and gives the galaxy position where a
 * move from start to goal begins.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IPositioningService : IService
{
	GalaxyPosition Get3DPosition(NodePosition position);

	GameNode GetGameNode(NodePosition position);

	GalaxyPosition GetMovementStartPosition(NodePosition start, NodePosition goal);
}
