using Cyrotor;

/// <summary>
/// What a diplomatic term costs an empire, in one resource.
/// </summary>
public interface IDiplomaticCost
{
	StaticString ResourceName { get; }

	float GetValueFor(Empire empire, DiplomaticTerm diplomaticTerm);
}
