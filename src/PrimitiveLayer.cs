/// <summary>
/// The layers in which the galaxy view draws its primitives (lines, circles).
/// </summary>
public static class PrimitiveLayer
{
	public enum Index
	{
		Default,
		Debug
	}
}
