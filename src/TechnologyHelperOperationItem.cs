using Cyrotor;

/// <summary>
/// One term of a technology helper variable, evaluated against the context of an empire.
/// </summary>
public abstract class TechnologyHelperOperationItem
{
	public abstract float GetValue(TechnologyHelperOperationContext context);

	/// <summary>
	/// Checks the item once the data is read; errors name the variable it belongs to.
	/// </summary>
	public virtual void PostDeserialization(StaticString definitionName)
	{
	}
}
