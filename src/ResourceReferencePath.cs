// Stand-in for the framework's asset reference: a resource path resolved through the engine's Resources; a missing prefab is a blank placeholder.
using System;

[Serializable]
public struct ResourceReferencePath
{
	public string Path;

	public ResourceReferencePath(string path)
	{
		this.Path = path;
	}

	public T Resolve<T>() where T : UnityEngine.Object
	{
		T asset = string.IsNullOrEmpty(this.Path) ? null : UnityEngine.Resources.Load<T>(this.Path);
		// No art is here: a prefab missing from the build is a blank placeholder.
		if (asset == null && typeof(T) == typeof(UnityEngine.GameObject))
		{
			asset = new UnityEngine.GameObject(this.Path ?? "Placeholder") as T;
		}
		return asset;
	}
}
