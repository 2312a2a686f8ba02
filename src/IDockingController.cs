using Cyrotor.Unity.Game;

/// <summary>
/// The view side of a dock; see DockingController.
/// </summary>
public interface IDockingController<TEntity, TGalaxyEntity> where TEntity : class, IGameEntity
{
	IDock<TEntity> Dock { get; }
}
