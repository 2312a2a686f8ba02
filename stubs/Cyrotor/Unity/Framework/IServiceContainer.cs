// Stand-in for the Cyrotor framework: a place where services are registered by their interface type.
namespace Cyrotor.Unity.Framework
{
	public interface IServiceContainer
	{
		void AddService<T>(T service) where T : class;

		T GetService<T>() where T : class;

		void RemoveService<T>() where T : class;
	}
}
