/// <summary>
/// Updated every frame while the game interface is in the state T.
/// </summary>
public interface IGameStateUpdatable<T>
{
	void Update(GameInterface gameInterface);
}
