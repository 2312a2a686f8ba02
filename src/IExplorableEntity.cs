/*
 * A game entity that carries an EntityExploration describing its exploration state.
 */
using Cyrotor.Unity.Game;

public interface IExplorableEntity : IGameEntity
{
	EntityExploration Exploration { get; }
}
