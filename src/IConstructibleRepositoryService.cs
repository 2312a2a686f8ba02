using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Every constructible of the game (improvements, recipes...), found by name.
/// </summary>
public interface IConstructibleRepositoryService : IService, IRepositoryService<IConstructible>
{
	bool TryGetValue(StaticString constructibleName, out IConstructible constructible);
}
