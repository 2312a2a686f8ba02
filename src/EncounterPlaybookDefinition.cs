using Cyrotor.Unity.Framework;

/// <summary>
/// The battle plays a group may choose from during an encounter.
/// </summary>
public class EncounterPlaybookDefinition : DatatableElement
{
	public EncounterPlaybookDefinition()
	{
		this.Plays = new EncounterPlayConfigurationDefinition[0];
	}

	public EncounterPlayConfigurationDefinition[] Plays { get; set; }
}
