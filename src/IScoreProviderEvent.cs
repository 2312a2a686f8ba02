/*
 * Describes a scoring event: the empire concerned, the empire that instigated it, and the score
 * provider's name.
 */
using Cyrotor;

public interface IScoreProviderEvent
{
	Cyrotor.Unity.Game.Empire Empire { get; }

	Cyrotor.Unity.Game.Empire Instigator { get; }

	StaticString ScoreProviderReferenceName { get; }
}
