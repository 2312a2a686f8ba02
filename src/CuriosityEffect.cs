using Cyrotor.Serialization;

/// <summary>
/// What a curiosity does to the empire that discovers it.
/// </summary>
public abstract class CuriosityEffect
{
	public abstract CuriosityEffectInfo ApplyEffect(Empire empire, ICuriosityController curiosityController, int applicationSeed);

	public virtual void Load()
	{
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
