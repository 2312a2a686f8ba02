/// <summary>
/// A panel exposing RealLabelHeightFactor, a float scale for label height.
/// </summary>
public interface ILabelsPanel
{
	float RealLabelHeightFactor { get; }
}
