using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Computes the curve a fleet follows when it turns around a node.
/// </summary>
public interface IFleetTrajectoryComputingService : IService
{
	List<Vector3> ComputeControlPointsForArcAroundNode(Vector3 nodePosition, Vector3 startPosition, Vector3 endPosition, Quaternion startOrientation, Quaternion endOrientation, float uTurnMaxAngle, float uTurnRadius, float angleMinPrecision);
}
