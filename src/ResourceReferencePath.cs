// Stand-in for the framework's asset reference: a resource path resolved through the engine's Resources.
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
		if (string.IsNullOrEmpty(this.Path))
		{
			return null;
		}
		return UnityEngine.Resources.Load<T>(this.Path);
	}
}
