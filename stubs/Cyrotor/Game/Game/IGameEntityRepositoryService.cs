// Stand-in for the framework's entity repository service: entities found by their GUID.
namespace Cyrotor.Unity.Game
{
	using System;
	using System.Collections.Generic;
	using Cyrotor.Unity.Framework;

	public interface IGameEntityRepositoryService : IService, IRepositoryService<IGameEntity>, IEnumerable<IGameEntity>
	{
		event EventHandler<GameEntityRepositoryChangeEventArgs> GameEntityRepositoryChange;

		IEnumerable<IGameEntity> GameEntities { get; }

		int Count { get; }

		IGameEntity this[GameEntityGUID guid] { get; }

		bool Contains(GameEntityGUID guid);

		GameEntityGUID GenerateGUID();

		GameEntityGUID[] GenerateGUID(int count);

		bool TryGetValue(GameEntityGUID guid, out IGameEntity gameEntity);

		bool TryGetValue<T>(GameEntityGUID guid, out T gameEntity);

		void Unregister(GameEntityGUID guid);
	}
}
