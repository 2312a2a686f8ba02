/// <summary>
/// Tries to apply a war points gain and reports whether it did.
/// </summary>
public interface IWarPointsProvider
{
	bool TryApplyWarPointsGain();
}
