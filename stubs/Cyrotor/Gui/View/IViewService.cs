// Stand-in for the framework's view: the service that knows the current view.
namespace Cyrotor.Unity.View
{
	using UnityEngine;

	public interface IViewService
	{
		MonoBehaviour CurrentView
		{
			get;
		}
	}
}
