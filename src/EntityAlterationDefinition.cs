using Cyrotor.Unity.Game;

/// <summary>
/// A change an action makes on a game entity, read from the data.
/// </summary>
public abstract class EntityAlterationDefinition
{
	public abstract void ApplyAlteration(IGameEntity gameEntity, bool refresh);

	public abstract void RemoveAlteration(IGameEntity gameEntity, bool refresh);
}
