// Stand-in for the framework's asset load request: the path asked for and the asset found (null when none).
public class ResourceManagerRequest
{
	public ResourceManagerRequest(string path, UnityEngine.Object asset)
	{
		this.Path = path;
		this.Asset = asset;
	}

	public string Path { get; private set; }

	public UnityEngine.Object Asset { get; private set; }
}
