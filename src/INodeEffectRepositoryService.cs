using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The node effects in play, by GUID, and the ones on a given node.
/// </summary>
public interface INodeEffectRepositoryService : IService, IRepositoryService<NodeEffect>
{
	bool TryGetValue(GameEntityGUID guid, out NodeEffect nodeEffect);

	void GetEffectsOnNode(GameEntityGUID nodeGUID, List<NodeEffect> nodeEffects);
}
