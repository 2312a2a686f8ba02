/// <summary>
/// Binds an axis mark to a value, its value range and a position range.
/// </summary>
public interface IGraphAxisMark
{
	void Bind(float value, float minValue, float maxValue, float minPosition, float maxPosition);
}
