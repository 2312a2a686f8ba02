/*
 * Looks up the droplist by name in the droplist database, draws a reward for the empire and wraps
 * it in an info. Apply returns null when the database is missing, the name is empty or unknown, or
 * no reward is drawn.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Draws a reward for the empire from a droplist.
/// </summary>
public class CuriosityEffectDefinition_Droplist : CuriosityEffectDefinition
{
	[XmlAttribute("Droplist")]
	public string DroplistName { get; set; }

	public override CuriosityEffectInfo Apply(Empire empire, Curiosity curiosity, int applicationSeed, int effectIndex)
	{
		IDatabase<Droplist> database = Databases.GetDatabase<Droplist>(false);
		Droplist droplist;
		if (database == null || string.IsNullOrEmpty(this.DroplistName) || !database.TryGetValue(this.DroplistName, out droplist))
		{
			return null;
		}
		IDroppable reward = Droplist.GetReward(empire, droplist);
		return (reward != null) ? new CuriosityEffectInfo_Droplist(reward) : null;
	}

	/// <summary>
	/// Only an empty name is caught at load; a name missing from the database shows up only as a
	/// null result in Apply.
	/// </summary>
	public override void PostDeserialization(StaticString curiosityName)
	{
		base.PostDeserialization(curiosityName);
		if (string.IsNullOrEmpty(this.DroplistName))
		{
			Data.LogError("Curiosity {0} has a droplist effect without a droplist.", curiosityName);
		}
	}
}
