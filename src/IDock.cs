using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor.Unity.Game;

/// <summary>
/// A game entity where entities of type T dock (a node where fleets dock).
/// </summary>
public interface IDock<T> : IGameEntity
{
	event CollectionChangeEventHandler OnDockedEntitiesCollectionChanged;

	ReadOnlyCollection<T> DockedEntities { get; }
}
