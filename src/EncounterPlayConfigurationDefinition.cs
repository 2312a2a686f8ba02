using Cyrotor.Unity.Xml;

/// <summary>
/// A play of an encounter playbook: a reference to its definition by name.
/// </summary>
public class EncounterPlayConfigurationDefinition
{
	private EncounterPlayDefinition playDefinition;

	public XmlNamedReference PlayReference { get; set; }

	public EncounterPlayDefinition GetPlayDefinition()
	{
		return XmlNamedReference.GetInstanceFromXmlReference<EncounterPlayDefinition>(this.PlayReference, ref this.playDefinition);
	}
}
