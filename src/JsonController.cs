using Newtonsoft.Json;

/// <summary>
/// The JSON serializer the answers to the AI are written with.
/// </summary>
public class JsonController
{
	public JsonController()
	{
		// Game objects point back at their owners, so a loop is cut rather than followed.
		this.JsonSerializer = JsonSerializer.Create(new JsonSerializerSettings
		{
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore
		});
	}

	public JsonSerializer JsonSerializer { get; set; }
}
