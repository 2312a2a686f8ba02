// Stand-in for the framework's asset loader: loads go to the engine's Resources (which holds no assets here).
public static class ResourceManager
{
	public static ResourceManagerRequest LoadAsync(string path)
	{
		return new ResourceManagerRequest(path, UnityEngine.Resources.Load(path));
	}
}
