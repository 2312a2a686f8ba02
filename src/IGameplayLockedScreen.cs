/// <summary>
/// A screen that the gameplay can lock; it tells whether it can be opened now.
/// </summary>
public interface IGameplayLockedScreen
{
	bool IsAccessible { get; }

	FailureInfo InaccessibilityFailureInfo { get; }
}
