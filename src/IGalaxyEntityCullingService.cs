using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// Knows which culled galaxy entities are visible, listed by entity type.
/// </summary>
public interface IGalaxyEntityCullingService : IService
{
	bool TryGetVisibleEntities<T>(out List<IGalaxyEntityWithCulling> visibleEntities) where T : IGalaxyEntityWithCulling;
}
