using Cyrotor.Unity.Framework;

/// <summary>
/// Another droplist to draw from.
/// </summary>
public class DroppableReferenceList : DroppableReference
{
	// Null when no droplist of that name is in the database.
	public Droplist FindReference()
	{
		IDatabase<Droplist> database = Databases.GetDatabase<Droplist>(false);
		Droplist droplist;
		if (database == null || !database.TryGetValue(this.Name, out droplist))
		{
			return null;
		}
		return droplist;
	}
}
