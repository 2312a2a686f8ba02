// Stand-in for the framework's rendering service waiter: asks the rendering services for T in a renderer context until it is there.
using UnityEngine;

public struct ServiceLoader<T> where T : class
{
	// How many times the service was asked for before it was found.
	public int Attempts { get; private set; }

	public bool TryGetService(ref T service, int rendererContextIndex, GameObject requester)
	{
		if (service == null)
		{
			this.Attempts++;
			service = Cyrotor.Unity.Graphics.Services.GetService<T>(rendererContextIndex);
		}
		return service != null;
	}
}
