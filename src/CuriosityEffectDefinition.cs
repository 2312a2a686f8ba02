using Cyrotor;

/// <summary>
/// One effect of a curiosity, applied to an empire when it discovers the curiosity.
/// </summary>
public abstract class CuriosityEffectDefinition
{
	// Null when the effect did nothing for this empire.
	public abstract CuriosityEffectInfo Apply(Empire empire, Curiosity curiosity, int applicationSeed, int effectIndex);

	public virtual void PostDeserialization(StaticString curiosityName)
	{
	}
}
