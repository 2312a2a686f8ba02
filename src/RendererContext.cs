// Stand-in for the renderer contexts: the context indexes the rendering services are registered under, and their names for logs.
public static class RendererContext
{
	public const int None = 0;

	public const int Battle = 1;

	public static string ToString(int rendererContextIndex)
	{
		switch (rendererContextIndex)
		{
		case RendererContext.None:
			return "None";
		case RendererContext.Battle:
			return "Battle";
		default:
			return rendererContextIndex.ToString();
		}
	}
}
