using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The phases an encounter goes through, in order; some are battle phases.
/// </summary>
public class EncounterSequenceDefinition : DatatableElement
{
	[XmlElement("Phase")]
	public EncounterPhaseDefinition[] Phases { get; set; } = new EncounterPhaseDefinition[0];

	/// <summary>
	/// Null when no sequence of that name is in the database.
	/// </summary>
	public static EncounterSequenceDefinition GetEncounterSequenceDefinition(StaticString name)
	{
		IDatabase<EncounterSequenceDefinition> database = Databases.GetDatabase<EncounterSequenceDefinition>(false);
		EncounterSequenceDefinition definition;
		if (database == null || StaticString.IsNullOrEmpty(name) || !database.TryGetValue(name, out definition))
		{
			return null;
		}

		return definition;
	}
}
