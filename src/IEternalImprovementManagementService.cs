using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// Keeps the eternal improvements of the galaxy, found by the star system they stand in.
/// </summary>
public interface IEternalImprovementManagementService : IService
{
	void RegisterEternalImprovement(StarSystemImprovement eternalImprovement);

	void UnregisterEternalImprovement(StarSystemImprovement eternalImprovement);

	IEnumerable<StarSystemImprovement> GetEternalImprovements(StarSystemNode node);

	bool IsMarketplaceBuiltOnSystem(StarSystemNode systemNode);
}
