// Stand-in for the framework's repository contract: a service that registers and unregisters values.
namespace Cyrotor.Unity.Game
{
	public interface IRepositoryService<T>
	{
		void Register(T value);

		void Unregister(T value);
	}
}
