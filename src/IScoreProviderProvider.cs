using Cyrotor;

/// <summary>
/// Something whose completion scores: the name of the score provider it feeds.
/// </summary>
public interface IScoreProviderProvider
{
	StaticString ScoreProviderReference { get; }
}
