// Stand-in for the framework's game entity contract: anything the entity repository can hold.
namespace Cyrotor.Unity.Game
{
	public interface IGameEntity
	{
		GameEntityGUID GUID { get; }
	}
}
