using Cyrotor.Unity.Framework;

/// <summary>
/// A technology, by the name of its definition.
/// </summary>
public class DroppableReferenceTechnology : DroppableReference
{
	// Null when no technology of that name is in the database.
	public ConstructibleElement ConstructibleElement
	{
		get
		{
			IDatabase<TechnologyDefinition> database = Databases.GetDatabase<TechnologyDefinition>(false);
			TechnologyDefinition technologyDefinition;
			if (database == null || !database.TryGetValue(this.Name, out technologyDefinition))
			{
				return null;
			}
			return technologyDefinition;
		}
	}
}
