/*
 * Names the politics that something impacts, as a static string.
 */
using Cyrotor;

public interface IPoliticalImpactProvider
{
	StaticString ImpactedPoliticsName { get; }
}
