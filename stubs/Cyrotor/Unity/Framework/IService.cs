// Stand-in for the Cyrotor framework: marker of a service registered in Services.
namespace Cyrotor.Unity.Framework
{
	public interface IService
	{
	}
}
