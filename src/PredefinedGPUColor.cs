/// <summary>
/// Named GPU colors; a single value, opaque white, is declared.
/// </summary>
public enum PredefinedGPUColor
{
	WhiteOpaque
}
