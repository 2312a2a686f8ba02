/// <summary>
/// Tells whether a targeting arrow may be used and sets its angle.
/// </summary>
public interface ITargetingArrowProvider
{
	bool CanUseTargetArrow { get; }

	void SetTargetingArrow(float angle);
}
