/*
 * Exposes the name of a booster as a StaticString.
 */
using Cyrotor;

public interface IBoosterProvider
{
	StaticString BoosterName { get; }
}
