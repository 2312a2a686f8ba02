// Stand-in for the framework's entity repository: a GUID -> entity table with a GUID counter.
namespace Cyrotor.Unity.Game
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public class GameEntityRepositoryService : IGameEntityRepositoryService
	{
		private readonly Dictionary<ulong, IGameEntity> gameEntities = new Dictionary<ulong, IGameEntity>();

		private ulong nextGUID = 1UL;

		public event EventHandler<GameEntityRepositoryChangeEventArgs> GameEntityRepositoryChange;

		public IEnumerable<IGameEntity> GameEntities
		{
			get
			{
				return this.gameEntities.Values;
			}
		}

		public int Count
		{
			get
			{
				return this.gameEntities.Count;
			}
		}

		public bool Contains(GameEntityGUID guid)
		{
			return this.gameEntities.ContainsKey(guid);
		}

		public GameEntityGUID GenerateGUID()
		{
			return new GameEntityGUID(this.nextGUID++);
		}

		public GameEntityGUID[] GenerateGUID(int count)
		{
			GameEntityGUID[] guids = new GameEntityGUID[Math.Max(0, count)];
			for (int index = 0; index < guids.Length; index++)
			{
				guids[index] = this.GenerateGUID();
			}

			return guids;
		}

		public void Register(IGameEntity gameEntity)
		{
			if (gameEntity == null || !gameEntity.GUID.IsValid)
			{
				throw new ArgumentException("A game entity needs a valid GUID to be registered.");
			}

			this.gameEntities[gameEntity.GUID] = gameEntity;
			if (this.nextGUID <= gameEntity.GUID)
			{
				this.nextGUID = (ulong)gameEntity.GUID + 1UL;
			}

			this.OnGameEntityRepositoryChange(GameEntityRepositoryChangeAction.Add, gameEntity.GUID);
		}

		public IGameEntity this[GameEntityGUID guid]
		{
			get
			{
				IGameEntity gameEntity;
				return this.gameEntities.TryGetValue(guid, out gameEntity) ? gameEntity : null;
			}
		}

		public bool TryGetValue(GameEntityGUID guid, out IGameEntity gameEntity)
		{
			return this.gameEntities.TryGetValue(guid, out gameEntity);
		}

		public bool TryGetValue<T>(GameEntityGUID guid, out T gameEntity)
		{
			IGameEntity value;
			if (this.gameEntities.TryGetValue(guid, out value) && value is T)
			{
				gameEntity = (T)value;
				return true;
			}

			gameEntity = default(T);
			return false;
		}

		public void Unregister(IGameEntity gameEntity)
		{
			if (gameEntity != null)
			{
				this.Unregister(gameEntity.GUID);
			}
		}

		public void Unregister(GameEntityGUID guid)
		{
			if (this.gameEntities.Remove(guid))
			{
				this.OnGameEntityRepositoryChange(GameEntityRepositoryChangeAction.Remove, guid);
			}
		}

		public IEnumerator<IGameEntity> GetEnumerator()
		{
			return this.gameEntities.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		private void OnGameEntityRepositoryChange(GameEntityRepositoryChangeAction action, GameEntityGUID guid)
		{
			if (this.GameEntityRepositoryChange != null)
			{
				this.GameEntityRepositoryChange(this, new GameEntityRepositoryChangeEventArgs(action, guid));
			}
		}
	}
}
