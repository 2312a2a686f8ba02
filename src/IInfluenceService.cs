/*
 * Maps nodes and galaxy positions to the ColonizedStarSystem that influences them through Try
 * methods that return a bool and give results in out parameters. The radius queries add the
 * maximum radius and, in the longer overload, an estimate of the next radius. UpdateInfluence sits
 * beside the InfluenceUpdated event and the InfluenceStrenghtPower value.
 */
using System;
using Cyrotor.Unity.Framework;

public interface IInfluenceService : IService
{
	event EventHandler<InfluenceUpdatedEventArgs> InfluenceUpdated;

	float InfluenceStrenghtPower
	{
		get;
	}

	void UpdateInfluence();

	bool TryGetInfluence(GameNode node, out ColonizedStarSystem systemWhichInfluences);

	bool TryGetInfluence(GalaxyPosition position, out ColonizedStarSystem systemWhichInfluences, bool ignoreRoots = false);

	bool TryGetInfluenceRadius(NodePosition nodePosition, out ColonizedStarSystem systemWhichInfluences, out float maximumInfluenceRadius);

	bool TryGetInfluenceRadius(NodePosition nodePosition, out ColonizedStarSystem systemWhichInfluences, out float maximumInfluenceRadius, out float nextInfluenceRadiusEstimation);
}
